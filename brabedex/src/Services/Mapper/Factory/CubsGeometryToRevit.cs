/*
 * Converts CUBS geometry records into Revit geometry. The ToRevit dispatcher switches on the
 * geometry type and hands each value to a typed converter, and it recurses through geometry
 * collections with composed transforms. Each converter places local points with the parent
 * Transform and converts them from the CUBS unit to Revit internal units with the Vector3 and Unit
 * helpers. It then builds bound lines, arcs, extruded or swept solids, or tessellated shapes with
 * the Revit geometry utilities. Spine profiles are first widened into a closed outline by
 * offsetting, mitring and chaining line segments. Several converters return null instead of
 * throwing when input is degenerate or Revit rejects it, and an async-local policy decides whether
 * flipped extrusions are moved back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using Autodesk.Revit.DB;
using NLog;
using brabedex.Models.CubsModel.CubsObject.Geometry;
using brabedex.Models.CubsModel.CubsObject.Geometry.Primitives;
using brabedex.Utils;
using Plane = Autodesk.Revit.DB.Plane;
using Extrusion = brabedex.Models.CubsModel.CubsObject.Geometry.Extrusion;
using Transform = brabedex.Models.CubsModel.CubsObject.Geometry.Primitives.Transform;

using Logger = NLog.Logger;
using Structure = Autodesk.Revit.DB.Structure;

namespace brabedex.Services.Mapper.Factory
{
    public static class CubsGeometryToRevit
    {
        /// <summary>
        /// Shared NLog logger; the converters that catch exceptions log them here as warnings
        /// before returning null.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Read through CurrentExtrusionFlipPolicy only by the Extrusion2d and Extrusion
        /// converters, and only when they reversed the extrusion direction. PreserveVolume is 0,
        /// the enum's default value, so a flow that never set the async-local value still reads
        /// PreserveVolume. Setting it affects only the current flow and the async work started from
        /// it.
        /// </summary>
        public enum ExtrusionFlipPolicy
        {
            /// <summary>Move a flipped extrusion back so it keeps its authored position.</summary>
            PreserveVolume = 0,

            /// <summary>Leave a flipped extrusion where the flipped direction puts it.</summary>
            AllowShift = 1
        }

        /// <summary>
        /// Async-local switch that selects how flipped extrusions are handled.
        /// Defaults to PreserveVolume.
        /// </summary>
        public static readonly AsyncLocal<ExtrusionFlipPolicy> CurrentExtrusionFlipPolicy =
            new AsyncLocal<ExtrusionFlipPolicy>
            {
                Value = ExtrusionFlipPolicy.PreserveVolume
            };

        /// <summary>
        /// Converts CUBS Geometry To Revit Solid Geometry
        /// </summary>
        /// <param name="tGeom"></param>
        /// <param name="transform"></param>
        /// <param name="localPlane"></param>
        /// <param name="material"></param>
        /// <param name="cubsUnit"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public static IList<GeometryObject> ToRevit(this TGeometry tGeom, Transform transform,
            Plane3d localPlane, Material material, Unit cubsUnit)
        {
            // Dispatches on the type tag and casts Value to the matching class. Types not listed,
            // and extrusions whose Depth is exactly zero, leave the switch and return null, so
            // callers must accept null.
            switch (tGeom.Type)
            {
                case GeometryType.GeometryCollection:
                    var geomColl = tGeom.Value as GeometryCollection;
                    var geometryObjects = new List<GeometryObject>();
                    // Each template is converted once for every placement listed under the same
                    // key in Instances.
                    foreach (var templateInstance in geomColl.Templates)
                    {
                        var templateKey = templateInstance.Key;
                        var tGeometry = templateInstance.Value;
                        var placements = geomColl.Instances[templateKey];
                        // Select is lazy, so each placement becomes a Transform only when the
                        // inner loop reaches it.
                        var transforms = placements.Select(placement => new Transform(placement));

                        foreach (var geometryTransform in transforms)
                        {
                            // Starts from a new Transform built from the parent and multiplies
                            // this placement into it, giving parent × placement. Nested
                            // collections repeat this step, so transforms compose from the outside
                            // in.
                            var newTransform = new Transform(transform);
                            newTransform *= geometryTransform;
                            var gObjs = tGeometry.ToRevit(newTransform, localPlane, material, cubsUnit);
                            // A child that converts to nothing, such as an unlisted type or a
                            // zero-depth extrusion, is skipped and does not abort the rest of the
                            // collection.
                            if (gObjs is null) continue;
                            geometryObjects.AddRange(gObjs);
                        }
                    }
                    return geometryObjects;

                case GeometryType.Polyline3d:
                    var poly = tGeom.Value as Polyline;
                    // Polylines become bound lines only; the local plane and material play no
                    // part.
                    return poly.ToRevit(transform, cubsUnit);

                case GeometryType.SweptDisk:
                    var sweptDisk = tGeom.Value as SweptDisk;
                    return sweptDisk.ToRevit(transform, localPlane,material, cubsUnit);

                case GeometryType.ExtrudedSpine2d:
                    var extSpine = tGeom.Value as ExtrudedSpine2d;
                    return extSpine.ToRevit(transform, localPlane, material, cubsUnit);

                case GeometryType.Extrusion3dAlongPolyline:
                    var ext3DAlongPoly = tGeom.Value as Extrusion3dAlongPolyline;
                    // A zero depth would give a flat body, so this case and the two other
                    // extrusion cases below break out and return null without calling their
                    // converter.
                    if (ext3DAlongPoly.Depth == 0) break;
                    return ext3DAlongPoly.ToRevit(transform, localPlane, material,  cubsUnit);

                case GeometryType.Extrusion:
                    var ext = tGeom.Value as Extrusion;
                    if (ext.Depth == 0) break;
                    return ext.ToRevit(transform,localPlane, material, cubsUnit);

                case GeometryType.Extrusion2d:
                    var ext2d = tGeom.Value as Extrusion2d;
                    if (ext2d.Depth == 0) break;
                    return ext2d.ToRevit(transform, localPlane,material, cubsUnit);

                case GeometryType.FacetedBrep:
                    var facetedBrep = tGeom.Value as FacetedBrep;
                    // Faceted breps need no local plane because their faces are already given as
                    // positioned points.
                    return facetedBrep.ToRevit(transform,material,  cubsUnit);

                default:
                    break;
            }
            // ReSharper disable once RedundantJumpStatement
            return null;
        }
        
        /// <summary>
        /// Convert Cubs-Polyline to Revit-Lines
        /// </summary>
        /// <param name="polyline"></param>
        /// <param name="parentTransform"></param>
        /// <param name="cubsUnit"></param>
        /// <returns></returns>
        public static Curve[] ToRevit(this Polyline polyline, Transform parentTransform, Unit cubsUnit)
        {
            // Builds one bound line per pair of consecutive points, so n points give n-1 lines and
            // fewer than two points give an empty array. Each endpoint goes through the parent
            // transform and then the unit conversion. Two consecutive points closer than Revit's
            // short-curve tolerance make Line.CreateBound throw, and nothing here catches it.
            var lines = new List<Curve>();

            var points = polyline.Points;
            for (var i = 0; i < points.Count - 1; i++)
            {
                var point = points[i];
                var p1 = parentTransform.TransformPoint(point);
                var sp = p1.ToRevit(cubsUnit);
                var point2 = points[i + 1];
                var p2 = parentTransform.TransformPoint(point2);
                var ep = p2.ToRevit(cubsUnit);
                var line = Autodesk.Revit.DB.Line.CreateBound(sp, ep);
                lines.Add(line);
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Convert CUBS Sweep to Revit Solid
        /// </summary>
        /// <param name="sweptDisk"></param>
        /// <param name="parentTransform"></param>
        /// <param name="localPlane"></param>
        /// <param name="material"></param>
        /// <param name="cubsUnit"></param>
        /// <returns></returns>
        public static GeometryObject[] ToRevit(this SweptDisk sweptDisk, Transform parentTransform, Plane3d localPlane,
            Material material, Unit cubsUnit)
        {
            var radius = sweptDisk.Radius;
            var directrix = sweptDisk.Directrix;
            // The directrix goes back through the general dispatcher with the same transform,
            // plane and material, and its result is used as a list of curves. A null result ends
            // the conversion with null.
            var curves = directrix.ToRevit(parentTransform, localPlane, material, cubsUnit);
            var curveList = (IList<Curve>)curves;
            if (curveList is null) return null;
            var loop = CurveLoop.Create(curveList);
            // The first directrix curve is taken as a Line. Its direction and its start point,
            // Evaluate at normalized parameter 0, place the circle.
            var line = curveList.First() as Autodesk.Revit.DB.Line;
            var xVec = line.Direction;
            var xAxis = XYZ.BasisX;
            // The second circle axis is the line direction crossed with world X. A direction
            // parallel to X is first replaced by world Y so that this cross product is not zero.
            // Example: a directrix along Y gives (0,1,0)×(1,0,0) = (0,0,-1).
            if (xVec.IsParallelTo(xAxis))
                xVec = XYZ.BasisY;
            var zVec = xVec.CrossProduct(xAxis).Normalize();
            
            var center = line.Evaluate(0, true);

            // The circle is made of two half arcs, 0 to π and π to 2π, as the Arc2d converter does
            // for full turns. zVec is orthogonal to world X by construction, and Arc.Create needs
            // its two axes to be orthogonal.
            var arcStart = Autodesk.Revit.DB.Arc.Create(center, radius, 0 * Math.PI, 1 * Math.PI, XYZ.BasisX, zVec);
            var arcEnd = Autodesk.Revit.DB.Arc.Create(center, radius, 1 * Math.PI, 2 * Math.PI, XYZ.BasisX, zVec);
            var loopEllipse =
                CurveLoop.Create(new List<Curve> { arcStart, arcEnd });

            var sPlane = loopEllipse.GetPlane();
            var dot = sPlane.Normal.DotProduct(xVec);
            
            // The result is loose geometry: the two circle halves followed by the directrix
            // curves, with no solid built from them.
            var go = new List<GeometryObject> { arcStart, arcEnd };
            go.AddRange(curveList);
            
            return go.ToArray();
        }

        /// <summary>
        /// Convert Cubs ExtrudedSpine2D to Revit Solid
        /// </summary>
        /// <param name="extSpine"></param>
        /// <param name="parentTransform"></param>
        /// <param name="localPlane"></param>
        /// <param name="material"></param>
        /// <param name="cubsUnit"></param>
        /// <returns></returns>
        public static Solid[] ToRevit(this ExtrudedSpine2d extSpine, Transform parentTransform, Plane3d localPlane,
            Material material, Unit cubsUnit)
        {
            // Depth is converted to internal units to set the extrusion length. The negative-depth
            // shift below uses the raw Depth in CUBS units on the transform, before any point is
            // converted.
            var extDistance = UnitUtils.ConvertToInternalUnits(extSpine.Depth, cubsUnit.ToRevitUnit());
            // Negative moves geometry down. Positive up...
            var transform = new Transform(parentTransform.Position, parentTransform.Rotation);
            
            // Works on a new transform built from the parent's position and rotation. A negative
            // depth shifts it by Depth along Z before any outline point is placed. The extrusion
            // always runs |Depth|, so the sign acts only through this shift. Example: Depth -0.2
            // shifts by -0.2 and the solid is 0.2 long.
            if (extSpine.Depth < 0) {
                transform.Translate(new Vector3(0, 0, (float) extSpine.Depth));
            }
            // Convert to Polyline2d
            var polyline2d = Spine2DToPolyline2D(extSpine.Profile);
            // The outline from Spine2DToPolyline2D repeats its first point at the end, so its
            // Count-1 segments close the loop.
            var loop = new CurveLoop();
            for (var i = 0; i < polyline2d.Count - 1; i++)
            {
                var point = polyline2d[i];
                var p1 = transform.TransformPoint(point);
                var sp = p1.ToRevit(cubsUnit);
                var point2 = polyline2d[i + 1];
                var p2 = transform.TransformPoint(point2);
                var ep = p2.ToRevit(cubsUnit);
                var line = Autodesk.Revit.DB.Line.CreateBound(sp, ep);
                loop.Append(line);
            }
            // The extrusion direction comes from the local plane's Z axis as given; it is not
            // passed through the parent transform. It is normalized after the unit conversion has
            // scaled it.
            var localNormal =
                localPlane.ZAxis.ToRevit(cubsUnit).Normalize();

            // Normal flip
            var flipped = false;
            var zDot = localNormal.DotProduct(XYZ.BasisZ);
            // Only an axis within 60° of straight down, with a dot against world Z below -0.5, is
            // reversed. Upward and near-horizontal axes keep their sign.
            if (Math.Abs(zDot) > 0.5 && zDot < 0)
            {
                localNormal = -localNormal;
                flipped = true;
            }
            // Faces of the solid take the given material, and no graphics style is set.
            var solidOptions = new SolidOptions(material.Id, ElementId.InvalidElementId);
            var length = Math.Abs(extDistance);
            var solid =
                GeometryCreationUtilities.CreateExtrusionGeometry(new[] { loop }, localNormal, length, solidOptions);

            return new[] { solid };
        }

        /// <summary>
        /// Convert Cubs Extrusion along a 3d Polyline to Revit Solid
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="parentTransform"></param>
        /// <param name="localPlane"></param>
        /// <param name="material"></param>
        /// <param name="cubsUnit"></param>
        /// <returns></returns>
        public static Solid[] ToRevit(this Extrusion3dAlongPolyline ext, Transform parentTransform, Plane3d localPlane,
            Material material, Unit cubsUnit)
        {
            try
            {
                // Depth is used only by the two-point branch; for a longer path the sweep sets the
                // length.
                var depth = UnitUtils.ConvertToInternalUnits(ext.Depth, cubsUnit.ToRevitUnit());
                var path = ext.ExtrusionPath;

                // A straight path is extruded along the local plane normal.
                if (path.Count == 2)
                {
                    // With exactly two path points, the path's own points are not used. The
                    // profile's outer loop, placed by the parent transform, is extruded by |depth|
                    // along the local plane normal.
                    var profile = ext.Profile.OuterLoop;
                    var loop = new CurveLoop();
                    // Consecutive outer-loop points become lines. The loop is closed only if the
                    // outer loop repeats its first point at the end.
                    for (var i = 0; i < profile.Count - 1; i++)
                    {
                        var sp = parentTransform.TransformPoint(profile[i]).ToRevit(cubsUnit);
                        var ep = parentTransform.TransformPoint(profile[i + 1]).ToRevit(cubsUnit);
                        loop.Append(Autodesk.Revit.DB.Line.CreateBound(sp, ep));
                    }

                    var localNormal = localPlane.ZAxis.ToRevit(cubsUnit).Normalize();

                    // Normal flip
                    var flipped = false;
                    // First pass: reverse an axis that lies within 60° of straight down.
                    var zDot = localNormal.DotProduct(XYZ.BasisZ);
                    if (Math.Abs(zDot) > 0.5 && zDot < 0)
                    {
                        localNormal = -localNormal;
                        flipped = true;
                    }

                    // Near-vertical axes are kept pointing up. For axes within 30° of horizontal
                    // (|dot| ≤ 0.5), the sign instead follows the local Z axis as rotated by the
                    // parent transform.
                    var upDot = localNormal.DotProduct(XYZ.BasisZ);
                    if (Math.Abs(upDot) > 0.5)
                    {
                        if (upDot < 0)
                        {
                            localNormal = -localNormal;
                            flipped = true;
                        }
                    }
                    else
                    {
                        var localAxisWorld = parentTransform.TransformDirection(localPlane.ZAxis).ToRevit(cubsUnit);
                        // A zero-length rotated axis gives no sign to compare against, so the
                        // normal is left as it is.
                        if (localAxisWorld.GetLength() > 1e-9)
                        {
                            localAxisWorld = localAxisWorld.Normalize();
                            if (localNormal.DotProduct(localAxisWorld) < 0)
                            {
                                localNormal = -localNormal;
                                flipped = true;
                            }
                        }
                    }

                    var solidOptions = new SolidOptions(material.Id, ElementId.InvalidElementId);
                    // The solid starts in the profile's plane and runs |depth| along the chosen
                    // normal; this converter applies no flip policy.
                    var solid = GeometryCreationUtilities.CreateExtrusionGeometry(new[] { loop }, localNormal,
                        Math.Abs(depth), solidOptions);
                    return new[] { solid };
                }

                // Otherwise sweep the profile along the path.
                var pathCurves = new List<Curve>();
                // Each pair of path points becomes a line. Each line starts where the previous one
                // ends, so CurveLoop.Create gets them end to end.
                for (var i = 0; i < path.Count - 1; i++)
                {
                    var sp = parentTransform.TransformPoint(path[i]).ToRevit(cubsUnit);
                    var ep = parentTransform.TransformPoint(path[i + 1]).ToRevit(cubsUnit);
                    pathCurves.Add(Autodesk.Revit.DB.Line.CreateBound(sp, ep));
                }
                var pathLoop = CurveLoop.Create(pathCurves);

                var profilePoints = ext.Profile.OuterLoop;
                var profileCurves = new List<Curve>();
                for (var i = 0; i < profilePoints.Count - 1; i++)
                {
                    var sp = parentTransform.TransformPoint(profilePoints[i]).ToRevit(cubsUnit);
                    var ep = parentTransform.TransformPoint(profilePoints[i + 1]).ToRevit(cubsUnit);
                    profileCurves.Add(Autodesk.Revit.DB.Line.CreateBound(sp, ep));
                }
                var profileLoop = CurveLoop.Create(profileCurves);

                var sweepOptions = new SolidOptions(material.Id, ElementId.InvalidElementId);
                // The profile is attached at parameter 0 of path curve 0, which is the start of
                // the path. Revit expects the profile loop to lie in a plane perpendicular to the
                // path there, so the placed outer loop must already be oriented that way.
                var sweep = GeometryCreationUtilities.CreateSweptGeometry(pathLoop, 0, 0, new[] { profileLoop },
                    sweepOptions);
                return new[] { sweep };
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException ex)
            {
                // Only Revit's InvalidOperationException is caught here, logged and turned into
                // null; other exceptions reach the caller.
                Logger.Warn(ex);
                return null;
            }
        }

        /// <summary>
        /// Convert CUBS Profile to Revit Solid
        /// </summary>
        /// <param name="facetedBrep"></param>
        /// <param name="parentTransform"></param>
        /// <param name="material"></param>
        /// <param name="cubsUnit"></param>
        /// <returns></returns>
        public static IList<GeometryObject> ToRevit(this FacetedBrep facetedBrep, Transform parentTransform,
            Material material, Unit cubsUnit)
        {
            // FacetedBrep -> TessellatedShape: try a solid first, fall back to a mesh.
            try
            {
                // Tries a solid first. A null or empty result, or a Revit
                // InvalidOperationException, moves on to a second build that targets a mesh.
                var go = ToRevitFacetedBrep(TessellatedShapeBuilderTarget.Solid);
                if (go != null && go.Count > 0) return go;
            
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException e)
            {
                Logger.Warn(e);
            }

            try
            {
                // The mesh attempt is the last one: an empty result or a Revit
                // InvalidOperationException gives null. Other exception types propagate from
                // either attempt.
                var go = ToRevitFacetedBrep(TessellatedShapeBuilderTarget.Mesh);
                return (go != null && go.Count > 0) ? go : null;
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException ex)
            {
                Logger.Warn(ex);
                return null;
            }

            // Local function that captures the faces, transform, material and unit. It builds a
            // fresh TessellatedShapeBuilder for the requested target on every call.
            IList<GeometryObject> ToRevitFacetedBrep(TessellatedShapeBuilderTarget target)
            {
                var builder = new TessellatedShapeBuilder();
                builder.Target = target;
                // With Fallback set to Mesh, the builder may return a mesh when the target cannot
                // be met, so even the solid attempt can yield mesh geometry.
                builder.Fallback = TessellatedShapeBuilderFallback.Mesh;
                // All faces go into one connected face set, opened with isSolid set to false.
                builder.OpenConnectedFaceSet(false);

                foreach (var face in facetedBrep.Faces)
                {
                    // Each outer-loop point is placed by the parent transform and converted to
                    // internal units before any comparison, so TOLERANCE applies in Revit units.
                    var facePoints = face.OuterLoop.Points
                        .Select(p => parentTransform.TransformPoint(p).ToRevit(cubsUnit))
                        .ToList();

                    // Drop the closing point and consecutive duplicates
                    if (facePoints.Count > 2 && facePoints.Last().IsAlmostEqualTo(facePoints.First(), Constants.TOLERANCE))
                        facePoints.RemoveAt(facePoints.Count - 1);
                    // Walks backwards so that RemoveAt does not shift indexes still to be checked.
                    // A point within TOLERANCE of its predecessor is dropped. Example: A, A', B, C
                    // with A' ≈ A becomes A, B, C.
                    for (var k = facePoints.Count - 1; k > 0; k--)
                        if (facePoints[k].IsAlmostEqualTo(facePoints[k - 1], Constants.TOLERANCE))
                            facePoints.RemoveAt(k);

                    // Distinct also removes repeats that are not adjacent, keeping the first
                    // occurrence and the order. An outline that revisits a vertex therefore loses
                    // the later visit.
                    facePoints = facePoints.Distinct(new XyzAlmostEqualityComparer(Constants.TOLERANCE)).ToList();
                    // Faces left with fewer than three points are skipped and not added to the
                    // builder.
                    if (facePoints.Count < 3) continue;

                    // The outline goes in as one face and the builder triangulates it, so an
                    // outline that is not convex, such as an L, keeps its shape.
                    builder.AddFace(new TessellatedFace(facePoints, material.Id));
                }

                // The face set must be closed before Build. The geometrical objects of the result
                // are returned unchanged.
                builder.CloseConnectedFaceSet();
                builder.Build();
                return builder.GetBuildResult().GetGeometricalObjects();
            }
        }
       

        /// <summary>
        /// Convert CUBS Profile to Revit Solid
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="parentTransform"></param>
        /// <param name="localPlane"></param>
        /// <param name="material"></param>
        /// <param name="cubsUnit"></param>
        /// <returns></returns>
        public static Solid[] ToRevit(
        this Extrusion2d ext,
        Transform parentTransform,
        Plane3d localPlane,
        Material material,
        Unit cubsUnit)
        {
            // Runtime-safety guards for damaged DGN / malformed CUBS data.
            try
            {
                // 0) Basic guards (invalid DGNs)
                if (ext == null || ext.Profile?.OuterLoop == null) return null;
                // Depths within 1e-9 of zero count as no extrusion, in addition to the exact-zero
                // check in the dispatcher.
                if (Math.Abs(ext.Depth) < 1e-9) return null;

                // Never alter caller data
                var t = new Transform(parentTransform.Position, parentTransform.Rotation);

                // 1) Local Z axis in world coordinates.
                var localZWorld = t.TransformDirection(new Vector3(0f, 0f, 1f)).ToRevit(cubsUnit);
                // A rotation that gives a zero-length local Z axis falls back to world Z.
                if (localZWorld.GetLength() < 1e-9) localZWorld = XYZ.BasisZ;
                localZWorld = localZWorld.Normalize();
                // verticalFactor is the |cos| of the angle between the placed local Z and world Z:
                // 1 for a profile lying flat, 0 for one standing on edge. A negative depth shifts
                // the working transform by Depth along Z only when this factor is at most 0.35,
                // that is local Z more than about 69° from world Z.
                var verticalFactor = Math.Abs(localZWorld.DotProduct(XYZ.BasisZ));

                // A negative depth on a placement that is not mostly vertical
                // moves the start plane by Depth.
                if (ext.Depth < 0 && verticalFactor <= 0.35)
                    t.Translate(new Vector3(0f, 0f, (float)ext.Depth));

                // 2) Geometry to Revit units
                var depthInternal = UnitUtils.ConvertToInternalUnits(Math.Abs(ext.Depth), cubsUnit.ToRevitUnit());

                // 3) Build loop (skip degenerate segments to avoid zero-length Revit lines)
                var pts = Utils.Utils.RemoveCollinearPoints(ext.Profile.OuterLoop);
                // Fewer than three points left after removing collinear ones cannot bound an area,
                // so the profile is dropped.
                if (pts == null || pts.Count < 3) return null;

                // close
                if (!pts[0].Equals(pts[pts.Count - 1])) pts.Add(pts[0]);

                // worldPts keeps the deduplicated world points for the profile normal, and
                // loopCurvesList gets one line per accepted step. start and prev hold the first
                // and the latest accepted point.
                var loopCurvesList = new List<Curve>();
                var worldPts = new List<XYZ>();
                XYZ start = null, prev = null;

                foreach (var pLocal in pts)
                {
                    // Only X and Y of each profile point are used. Z is forced to 0, so the
                    // profile lies in the local XY plane before it is transformed.
                    var wCad = t.TransformPoint(new Vector3(pLocal.X, pLocal.Y, 0f));
                    var w = wCad.ToRevit(cubsUnit);

                    if (start == null)
                    {
                        start = w;
                        prev = w;
                        worldPts.Add(w);
                        continue;
                    }

                    // A point within TOLERANCE of the previous accepted point is skipped, so no
                    // zero-length line reaches Line.CreateBound.
                    if (prev != null && prev.IsAlmostEqualTo(w, Constants.TOLERANCE)) continue;

                    loopCurvesList.Add(Autodesk.Revit.DB.Line.CreateBound(prev, w));
                    worldPts.Add(w);
                    prev = w;
                }

                if (start == null || prev == null) return null;
                // The closed point list normally ends on start, which makes this test false. It
                // adds a closing line only when the last accepted point ended somewhere else.
                if (!prev.IsAlmostEqualTo(start, Constants.TOLERANCE)) loopCurvesList.Add(Autodesk.Revit.DB.Line.CreateBound(prev, start));

                // Fewer than three lines cannot enclose an area, and IsOpen catches loops whose
                // ends still do not meet.
                if (loopCurvesList.Count < 3) return null;
                
                var loop = CurveLoop.Create(loopCurvesList);
                if (loop.IsOpen()) return null;

                // 4) Extrusion direction: mostly vertical placements use the placed local Z axis,
                // all others the profile normal.
                var flipped = false;
                XYZ extrusionDirection;
                // Mostly vertical placements, with |dot| > 0.35, extrude along the placed local Z,
                // turned upward if it points down. This branch never sets flipped, so no shift
                // follows. Example: local Z at (0,0,-1) extrudes along (0,0,1) with no shift.
                var planarZDot = localZWorld.DotProduct(XYZ.BasisZ);
                if (Math.Abs(planarZDot) > 0.35)
                {
                    extrusionDirection = planarZDot < 0 ? -localZWorld : localZWorld;
                }
                else
                {
                    // Placements standing more on edge use the normal of the world profile points
                    // as the direction. If that computation throws, the placed local Z is used
                    // instead.
                    try { extrusionDirection = ComputeProfileNormal(worldPts); }
                    catch { extrusionDirection = localZWorld; }

                    // The sign of the normal is then matched to the local plane's Z axis rotated
                    // by the working transform, and a reversal marks the extrusion as flipped.
                    var localAxisWorld = t.TransformDirection(localPlane.ZAxis).ToRevit(cubsUnit);
                    if (localAxisWorld.GetLength() > 1e-9)
                    {
                        localAxisWorld = localAxisWorld.Normalize();
                        if (extrusionDirection.DotProduct(localAxisWorld) < 0)
                        {
                            extrusionDirection = -extrusionDirection;
                            flipped = true;
                        }
                    }

                    // A direction pointing more than slightly down, with a dot against world Z
                    // below -0.1, is reversed and flipped is toggled. Two reversals therefore
                    // cancel and leave flipped false.
                    var dot = extrusionDirection.DotProduct(XYZ.BasisZ);
                    if (dot < -0.1)
                    {
                        extrusionDirection = -extrusionDirection;
                        flipped = !flipped;
                    }

                    extrusionDirection = extrusionDirection.Normalize();
                }
                var solidOptions = new SolidOptions(material.Id, ElementId.InvalidElementId);

                // 5) Solid
                var solid = GeometryCreationUtilities.CreateExtrusionGeometry(new[] { loop }, extrusionDirection, depthInternal, solidOptions);
                if (solid == null) return null;

                // Under PreserveVolume, a flipped solid is translated by -direction × depth. This
                // puts it on the side that the unflipped direction would have filled. Example:
                // direction (0,0,1) and depth 0.5 ft give a shift of (0,0,-0.5).
                if (flipped && CurrentExtrusionFlipPolicy.Value == ExtrusionFlipPolicy.PreserveVolume)
                {
                    // The extrusion direction was flipped.
                    // Move the solid back by h against that direction.
                    var shift = -extrusionDirection * depthInternal;
                    solid = SolidUtils.CreateTransformed(
                        solid,
                        Autodesk.Revit.DB.Transform.CreateTranslation(shift));
                }
                return new[] { solid };
            }
            catch (Exception ex)
            {
                // Any exception, from Revit or elsewhere, is logged with the depth and the raw
                // point count and turned into null.
                Logger.Warn(ex, $"Extrusion2d.ToRevit failed. depth={ext?.Depth}, pts={ext?.Profile?.OuterLoop?.Count}");
                return null;
            }
        }


        /// <summary>
        /// Returns the unit normal from the first pair of points, taken against p0, whose cross
        /// product is not near zero. Its sign follows the winding, so points running
        /// counterclockwise seen from above give +Z. Example: (0,0,0), (1,0,0), (0,1,0) give
        /// (1,0,0)×(0,1,0) = (0,0,1). Fewer than three points, or points all on one line, give
        /// world Z.
        /// </summary>
        private static XYZ ComputeProfileNormal(IList<XYZ> worldPts)
        {
            if (worldPts == null || worldPts.Count < 3) return XYZ.BasisZ;

            var p0 = worldPts[0];

            for (int i = 1; i < worldPts.Count - 1; i++)
            {
                var v1 = worldPts[i] - p0;
                // Points that coincide with p0 give no direction and are skipped.
                if (v1.GetLength() < 1e-9) continue;

                for (int j = i + 1; j < worldPts.Count; j++)
                {
                    var v2 = worldPts[j] - p0;
                    if (v2.GetLength() < 1e-9) continue;

                    var n = v1.CrossProduct(v2);
                    var len = n.GetLength();
                    if (len > 1e-9)
                        return n / len;
                }
            }

            return XYZ.BasisZ; // fallback
        }


        
        /// <summary>
        /// Equality used by Distinct: two XYZ values match when IsAlmostEqualTo finds them within
        /// the tolerance, and two nulls match each other.
        /// </summary>
        private sealed class XyzAlmostEqualityComparer : IEqualityComparer<XYZ>
        {
            private readonly double _tol;

            public XyzAlmostEqualityComparer(double tol)
            {
                _tol = tol;
            }

            public bool Equals(XYZ a, XYZ b)
            {
                if (ReferenceEquals(a, b)) return true;
                if (a is null || b is null) return false;
                return a.IsAlmostEqualTo(b, _tol);
            }

            /// <summary>
            /// The hash snaps each coordinate to a grid of cells the size of the tolerance and
            /// mixes the three cell indexes. Example: with a tolerance of 0.001, X = 0.0123 falls
            /// in cell 12.
            /// </summary>
            public int GetHashCode(XYZ obj)
            {
                // Cheap spatial bucket. Keep it crude.
                var ix = (int)Math.Round(obj.X / _tol);
                var iy = (int)Math.Round(obj.Y / _tol);
                var iz = (int)Math.Round(obj.Z / _tol);
                // unchecked lets the multiply-add wrap on overflow instead of throwing in a
                // checked build.
                unchecked
                {
                    int h = 17;
                    h = h * 31 + ix;
                    h = h * 31 + iy;
                    h = h * 31 + iz;
                    return h;
                }
            }
        }

        
        /// <summary>
        /// Convert Cubs Arc to Revit Arc List.
        /// This is because Revit can not hold a arc with more than 360 degrees
        /// </summary>
        /// <param name="arc"></param>
        /// <param name="parentTransform"></param>
        /// <param name="cubsUnit"></param>
        /// <returns></returns>
        // ─────────────────────────────────────────────────────────────────────
        // SPLIT POLICY
        // - Split into 2 semicircles if |sweep| === 360°
        // - Otherwise build a single Arc (0.5° → 359.5° stay single)
        // Geometry only. No metadata. No simplification.
        public static List<Autodesk.Revit.DB.Arc> ToRevit(this Arc2d arc, Transform parentTransform, Unit cubsUnit)
        {
            // Only the centre goes through the parent transform. The arc axes are world X and Y,
            // so the arc lies in a plane parallel to world XY through the placed centre. The
            // radius is converted to internal units.
            var center = parentTransform.TransformPoint(arc.CenterPoint).ToRevit(cubsUnit);
            var radius = UnitUtils.ConvertToInternalUnits(arc.Radius, cubsUnit.ToRevitUnit());

            // Exact full turn: split into 2 semicircles.
            if (Math.Abs(arc.StartAngle - arc.EndAngle).AlmostEqualTo(360d))
            {
                // A sweep whose size is about 360 degrees, as judged by AlmostEqualTo, becomes two
                // half circles from 0 to π and from π to 2π. The stored start angle is not used
                // for them.
                var a1 = Autodesk.Revit.DB.Arc.Create(center, radius, 0, Math.PI, XYZ.BasisX, XYZ.BasisY);
                var a2 = Autodesk.Revit.DB.Arc.Create(center, radius, Math.PI, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY);
                return new List<Autodesk.Revit.DB.Arc> { a1, a2 };
            }

            // Other arcs keep their own angles, converted from degrees to Revit's internal
            // radians. Example: 90 to 180 degrees becomes π/2 to π. Arc.Create needs the end angle
            // above the start angle.
            double startAngle = UnitUtils.ConvertToInternalUnits(arc.StartAngle, UnitTypeId.Degrees);
            double endAngle = UnitUtils.ConvertToInternalUnits(arc.EndAngle, UnitTypeId.Degrees);

            var aOne = Autodesk.Revit.DB.Arc.Create(center, radius, startAngle, endAngle, XYZ.BasisX, XYZ.BasisY);
            return new List<Autodesk.Revit.DB.Arc> { aOne };
        }








        /// <summary>
        /// Convert Cubs 3d Profile to Revit Solid
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="parentTransform"></param>
        /// <param name="localPlane"></param>
        /// <param name="material"></param>
        /// <param name="cubsUnit"></param>
        /// <returns></returns>
        public static Solid[] ToRevit(this Extrusion ext, Transform parentTransform, Plane3d localPlane,
            Material material, Unit cubsUnit)
        {
            try
            {          
                // The negative-depth shift goes on this new transform t, built from the parent's
                // position and rotation.
                var t = new Transform(parentTransform.Position, parentTransform.Rotation);
            
                // A negative depth shifts t by Depth along Z before the arcs are placed, and the
                // solid then uses |depth|.
                if (ext.Depth < 0)
                {
                    t.Translate(new Vector3(0, 0, (float)ext.Depth));
                }
                var depth = UnitUtils.ConvertToInternalUnits(ext.Depth, cubsUnit.ToRevitUnit());
                // The outer loop's Value is treated as a CompositeCurve of tagged curves, and
                // every member must be an Arc2d.
                var profile = ext.Profile.OuterLoop.Value;
                var profileCurves = profile as CompositeCurve;
                var loop = new CurveLoop();

                foreach (var tCurve in profileCurves)
                {
                var curveType = tCurve.Type;
                switch (curveType)
                {
                    case GeometryType.Arc2d:
                    // Arc2d -> Revit Arc conversion is centralized in Arc2d.ToRevit(...).
                    var arc2D = tCurve.Value as Arc2d;
                    // Each Arc2d adds one arc, or two halves for a full turn, appended in order.
                    // CurveLoop.Append needs each arc to start where the previous one ended.
                    var arcs = arc2D.ToRevit(t, cubsUnit);
                    if (arcs.Count > 1)
                    {
                        foreach (var revArc in arcs)
                        {
                            loop.Append(revArc);
                        }
                    } else
                    {
                        loop.Append(arcs[0]);
                    }
                    break;

                    default:
                    // Any other curve type throws. The outer catch logs it, and the whole
                    // extrusion returns null.
                    throw new NotSupportedException("Curve type not supported. Type: " + curveType.ToString());
                    }

                }
                var localNormal =
                    localPlane.ZAxis.ToRevit(cubsUnit).Normalize();
                // Normal flip
                var flipped = false;
                // Uses the same downward-axis rule as the spine converter, but here the reversal
                // is recorded for the flip policy.
                var zDot = localNormal.DotProduct(XYZ.BasisZ);
                if (Math.Abs(zDot) > 0.5 && zDot < 0)
                {
                    localNormal = -localNormal;
                    flipped = true;
                }

                var solidOptions = new SolidOptions(material.Id, ElementId.InvalidElementId);
                var length = Math.Abs(depth);
                var sol =
                    GeometryCreationUtilities.CreateExtrusionGeometry(new[] { loop }, localNormal, length,
                        solidOptions);

                // Under PreserveVolume, a reversed solid is moved back by -normal × length, so it
                // covers the side the downward axis pointed to.
                if (sol != null & flipped && CurrentExtrusionFlipPolicy.Value == ExtrusionFlipPolicy.PreserveVolume)
                {
                    // The sketch normal was mirrored because the local axis points down.
                    // Move the extrusion back by h against the extrusion direction.
                    var shift = -localNormal * length;
                    sol = SolidUtils.CreateTransformed(
                        sol,
                        Autodesk.Revit.DB.Transform.CreateTranslation(shift));
                }
                return new[] { sol };
            } catch (Exception ex) {
                // Any failure, including an unsupported curve type, is logged and gives null.
                Logger.Warn(ex, "Extrusion.ToRevit failed");
                return null;
            }
        }


        /// <summary>
        /// Convert a CUBS-Point to a RevitPoint
        /// </summary>
        /// <param name="point"></param>
        /// <param name="cubsUnit">Default: Meter</param>
        /// <returns></returns>
        public static XYZ ToRevit(this Vector3 point, Unit cubsUnit = Unit.Meter)
        {
            // Each coordinate is converted from the CUBS unit to Revit's internal length unit,
            // feet, and the default unit is metres. Example: (1, 2, 0) in metres becomes about
            // (3.281, 6.562, 0). Direction vectors also pass through here and get scaled, so
            // callers normalize them afterwards.
            var sourceUnit = cubsUnit.ToRevitUnit();
            var x = UnitUtils.ConvertToInternalUnits(point.X, sourceUnit);
            var y = UnitUtils.ConvertToInternalUnits(point.Y, sourceUnit);
            var z = UnitUtils.ConvertToInternalUnits(point.Z, sourceUnit);
            return new XYZ(x, y, z);
        }

        /// <summary>
        /// Converts a CUBS Unit to a Revit Unit
        /// </summary>
        /// <param name="cubsUnit"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public static ForgeTypeId ToRevitUnit(this Unit cubsUnit)
        {
            // Meter and Meters map to the same Revit unit, and Degrees serves angles. Any other
            // value throws NotSupportedException, which the Polyline and spine converters do not
            // catch.
            return cubsUnit switch
            {
                Unit.Millimeter => UnitTypeId.Millimeters,
                Unit.Meter => UnitTypeId.Meters,
                Unit.Meters => UnitTypeId.Meters,
                Unit.Degrees =>UnitTypeId.Degrees,
                _ => throw new NotSupportedException($"{cubsUnit}not supported!")
            };
        }
        
        /// <summary>
        /// Convert a CUBS spine2D Profile to a closed 2D polyline
        /// </summary>
        /// <param name="spine2D"></param>
        /// <returns></returns>
        public static List<Vector3> Spine2DToPolyline2D(ExtSpine2dProfile spine2D)
        {
            // Builds the outline of a plate of the profile's width around the spine. Each spine
            // segment gets one offset line on each side, the lines are mitred at the bends, and
            // then everything is chained into one closed point list.
            var topLines = OffsetLines(spine2D, false);
            var btmLines = OffsetLines(spine2D, true);

            // Use Miter Join to extend CL1 to CL2. This will form a closed Polyline loop            
            List<LineSegment> joinedTopLines, joinedBtmLines;
            // Mitring runs only when there is a bend to join. A two-point or straight spine keeps
            // its offset lines, whose ends already meet.
            if (spine2D.Points.Count > 2 && !IsCollinear(spine2D))
            {
                joinedTopLines = ExtendLines(topLines);
                joinedBtmLines = ExtendLines(btmLines);
            } else
            {
                joinedTopLines = topLines;
                joinedBtmLines = btmLines;
            }


            return ReorgToPolyline(joinedTopLines, joinedBtmLines);
        }

        /// <summary>
        /// Create Offset Lines from a ExtSpine2D
        /// </summary>
        /// <param name="spine2D"></param>
        /// <param name="isOpposite"></param>
        /// <returns></returns>
        private static List<LineSegment> OffsetLines(ExtSpine2dProfile spine2D, bool isOpposite)
        {
            var points = spine2D.Points;
            var width = spine2D.Width;
            var Lines = new List<LineSegment>();

            for (var i = 0; i < points.Count - 1; i++)
            {
                var p1 = points[i];
                var p2 = points[i + 1];

                // Only X and Y are used. Rotating the unit direction by +90° gives the left-hand
                // normal (-y, x), rounded to four decimals so the noise in cos(π/2) becomes 0.
                var v = new Vector3(p2.X - p1.X, p2.Y - p1.Y, 0);
                var distance = Math.Sqrt(v.X * v.X + v.Y * v.Y);
                var unitV = Vector3.Normalize(v);
                var angle = Math.PI / 2;
                var perpV = new Vector3(
                    (float)Math.Round(unitV.X * Math.Cos(angle) - unitV.Y * Math.Sin(angle), 4),
                    (float)Math.Round(unitV.X * Math.Sin(angle) + unitV.Y * Math.Cos(angle), 4),
                    0);

                // With isOpposite false the line is offset half the width to the left of the
                // travel direction; with true, to the right. Example: segment (0,0)→(10,0) with
                // width 2 gives (0,1)→(10,1) and (0,-1)→(10,-1).
                var o = isOpposite ? -1 : 1;

                // Calculate Points for Offset Line.
                var st = new Vector3(
                    (float)(p1.X + width / 2 * o * perpV.X),
                    (float)(p1.Y + width / 2 * o * perpV.Y),
                    0);

                var en = new Vector3(
                    (float)(p2.X + width / 2 * o * perpV.X),
                    (float)(p2.Y + width / 2 * o * perpV.Y),
                    0);

                Lines.Add(new LineSegment { From = st, To = en });
            }
            return Lines;
        }

        /// <summary>
        /// Extend all ends of the segment to intersect with the next segmnet
        /// </summary>
        /// <param name="offsetLines"></param>
        /// <returns></returns>
        private static List<LineSegment> ExtendLines(List<LineSegment> offsetLines)
        {
            var extLines = new List<LineSegment>();

            for (var i = 0; i < offsetLines.Count - 1; i++)
            {
                // For each adjacent pair, the corner is where the two infinite lines cross, and
                // both the first line's end and the next line's start move there. LineSegment is a
                // class, so these edits also change the segments in the input list. Example: spine
                // (0,0),(10,0),(10,10) with width 2 meets its left lines y=1 and x=9 at (9,1).
                var ln = offsetLines[i];
                var nextLn = offsetLines[i + 1];
                var pt = FindIntersect(ln, nextLn);
                ln.To = pt;
                nextLn.From = pt;
                // Fill in first entry
                if (i == 0)
                {
                    // The first segment is added once at i = 0 and each later step adds only the
                    // next one, so the output keeps the input's count.
                    extLines.Add(ln);
                }
                extLines.Add(nextLn);
            }
            return extLines;
        }


        /// <summary>
        /// Find the Intersection of two Lines
        /// </summary>
        /// <param name="ln1"></param>
        /// <param name="ln2"></param>
        /// <returns></returns>
        private static Vector3 FindIntersect(LineSegment ln1, LineSegment ln2)
        {
            double l1P1X = ln1.From.X;
            double l1P2X = ln1.To.X;
            double l2P1X = ln2.From.X;
            double l2P2X = ln2.To.X;

            double l1P1Y = ln1.From.Y;
            double l1P2Y = ln1.To.Y;
            double l2P1Y = ln2.From.Y;
            double l2P2Y = ln2.To.Y;

            // Standard intersection of two lines through two points each. detl is the 2D cross
            // product of the two direction vectors and is zero for parallel lines.
            var detl = (l1P1X - l1P2X) * (l2P1Y - l2P2Y) - (l1P1Y - l1P2Y) * (l2P1X - l2P2X);

            if (Math.Abs(detl) < double.Epsilon)
            {
                // double.Epsilon is the smallest positive double, so only an exactly zero
                // determinant comes here. The midpoint of the first line's end and the second
                // line's start is used, and for collinear offsets these two points coincide.
                return new Vector3((float)((l1P2X + l2P1X) / 2), (float)((l1P2Y + l2P1Y) / 2), 0);
            }

            var x = ((l1P1X * l1P2Y - l1P1Y * l1P2X) * (l2P1X - l2P2X) - (l1P1X - l1P2X) * (l2P1X * l2P2Y - l2P1Y * l2P2X)) / detl;
            var y = ((l1P1X * l1P2Y - l1P1Y * l1P2X) * (l2P1Y - l2P2Y) - (l1P1Y - l1P2Y) * (l2P1X * l2P2Y - l2P1Y * l2P2X)) / detl;
            return new Vector3((float)x, (float)y, 0);
        }

        /// <summary>
        /// Reorg ordering of input to form a continuous loop
        /// </summary>
        /// <param name="topLines"></param>
        /// <param name="btmLines"></param>
        /// <returns></returns>
        private static List<Vector3> ReorgToPolyline(List<LineSegment> topLines, List<LineSegment> btmLines)
        {
            // Walks the top side forward, taking the first From and then each To, and the bottom
            // side backward, then repeats the first point. Example for the straight case above:
            // (0,1), (10,1), (10,-1), (0,-1), (0,1).
            var points = new List<Vector3>();
            if (topLines.Count > 0) {

                points.Add(topLines[0].From);
                foreach (var tl in topLines)
                {
                    points.Add(tl.To);
                }
            }
            if (btmLines.Count > 0) {

                // Reverse reorders the caller's bottom list in place. Afterwards btmLines[0] is
                // the last segment, whose To is the far end of the plate.
                btmLines.Reverse();
                points.Add(btmLines[0].To);
                foreach (var bl in btmLines)
                {
                    points.Add(bl.From);
                }
            }
            if (points.Count > 0)
            {
                // Plates need first point as the last point.
                points.Add(points[0]);
            }


            return points;
        }

        /// <summary>
        /// Determining if points in Cubs Profile are part of a line
        /// </summary>
        /// <param name="spine2D"></param>
        /// <returns></returns>
        private static bool IsCollinear(ExtSpine2dProfile spine2D)
        {
            var points = spine2D.Points;
            // Fewer than three points cannot bend, so they count as collinear.
            if (points.Count < 3) return true;

            for (var i = 0; i < points.Count - 2; i++)
            {
                var ptA = points[i];
                var ptB = points[i + 1];
                var ptC = points[i + 2];

                // detC is twice the area of triangle A, B, C, and any triple above 1e-12 means a
                // bend. Example: (0,0), (1,0), (2,0.001) give 0.001, so the method returns false.
                var detC = Math.Abs((ptB.X - ptA.X) * (ptC.Y - ptA.Y) - (ptB.Y - ptA.Y) * (ptC.X - ptA.X));

                var tolerance = 1e-12;
                // Adjust tolerance as needed

                if (detC > tolerance)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mutable segment whose From and To are rewritten in place by ExtendLines.
        /// </summary>
        private class LineSegment
        {
            public Vector3 From { get; set; }
            public Vector3 To { get; set; }
        }
    }
}
