/*
 * Builds Revit DirectShape solids for site pathways and site zones from CubsObject data. A pathway
 * is read from the criteria JSON: an outer loop plus optional holes, placed through the object's
 * world transform and extruded upward by a depth. A zone polygon is moved to world space,
 * flattened to its lowest Z and extruded 1 mm. A landscaping area may then be raised onto a host
 * surface found under its footprint. Both paths register a site material, apply a solid fill
 * override and write site parameters onto the new element.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using NLog;
using brabedex.Dtos;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.CubsModel.CubsObject.Geometry;
using brabedex.Models.CubsModel.CubsObject.Geometry.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Transform = brabedex.Models.CubsModel.CubsObject.Geometry.Primitives.Transform;

namespace brabedex.Services.Mapper.Factory
{
    public partial class RevitFactory
    {
        /// <summary>
        /// Returns null without creating anything unless the path type is driveway or footpath and
        /// the geometry yields a valid outer loop and extrusion.
        /// </summary>
        private Autodesk.Revit.DB.Element CreatePathwayCriteria(CubsObject cubsObject)
        {
            dynamic criteria = cubsObject.Criteria;
            // Tries a key lookup first and falls back to a PathType property, so both JSON-shaped
            // and typed criteria are read.
            var pathType = criteria?["pathType"]?.ToString() ?? criteria?.PathType?.ToString();
            // Normalizing lets values such as " Driveway" match the checks below.
            pathType = (pathType ?? "").Trim().ToLowerInvariant();

            if (pathType != "driveway" && pathType != "footpath")
            {
                return null;
            }

            var cv = criteria?["geometry"]?["value"] as JObject;
            if (cv == null)
            {
                Logger.Warn("❌ Pathway criteria.geometry.value missing");
                return null;
            }

            var outerJ = cv.SelectToken("profile.performance.outerLoop") as JArray;
            if (outerJ == null || outerJ.Count < 3)
            {
                Logger.Warn("❌ Pathway outerLoop not found");
                return null;
            }

            // Holes come from a single innerLoop and from an innerLoops list, each looked up under
            // profile.performance first and then directly under profile; a hole is kept only with
            // at least three points.
            var innerLoopsJ = new List<JArray>();
            var innerSingle = (cv.SelectToken("profile.performance.innerLoop") as JArray)
                           ?? (cv.SelectToken("profile.innerLoop") as JArray);
            if (innerSingle != null && innerSingle.Count >= 3) innerLoopsJ.Add(innerSingle);

            var innerMany = (cv.SelectToken("profile.performance.innerLoops") as JArray)
                         ?? (cv.SelectToken("profile.innerLoops") as JArray);
            if (innerMany != null)
            {
                foreach (var t in innerMany)
                {
                    if (t is JArray j && j.Count >= 3) innerLoopsJ.Add(j);
                }
            }

            // Style/material
            var style = new StyleValue
            {
                Color = pathType == "footpath" ? new List<double> { 0.60, 0.60, 0.60 }
                                               : new List<double> { 0.35, 0.30, 0.25 },
                Opacity = 1.0
            };
            // The material key follows the normalized type, for example "Site-footpath".
            UpsertMaterialMap($"Site-{pathType}", null, style, MaterialMap);

            // Z height
            var depthToken = cv.SelectToken("depth");
            // Depth defaults to 0.10 m, which converts to about 0.328 ft in Revit internal units.
            double depthM = depthToken == null ? 0.10 : depthToken.Value<double>();
            var height = UnitUtils.ConvertToInternalUnits(depthM, UnitTypeId.Meters);

            // Transform used when converting the loop points
            var tx = FindWorldTransform(cubsObject.Id);

            // Geometry
            var outerPts = ReadPoints(outerJ, tx);

            var loops = new List<CurveLoop>();

            // Outer loop first
            var outerCl = XyzLoopToCurveLoop(outerPts, outer: true);
            // The outer loop must give at least three curves, otherwise no element is made.
            if (outerCl.NumberOfCurves() < 3) return null;
            loops.Add(outerCl);

            // Then the holes
            foreach (var j in innerLoopsJ)
            {
                var pts = ReadPoints(j, tx);
                // Holes need four points here, so a three-point hole accepted from the JSON is
                // still dropped at this step.
                if (pts.Count < 4) continue;

                var cl = XyzLoopToCurveLoop(pts, outer: false);
                if (cl.NumberOfCurves() >= 3) loops.Add(cl);
            }

            // The outer loop is first in the list and holes follow, all extruded along +Z by the
            // depth.
            Solid extrusion = GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisZ, height);
            if (extrusion == null) return null;

            // Create DS
            var cat = Category.GetCategory(RvtDocument, BuiltInCategory.OST_GenericModel);

            var ds = DirectShape.CreateElement(RvtDocument, cat.Id);
            ds.Name = cubsObject.Name ?? "Pathway";
            ds.SetShape(new List<GeometryObject> { extrusion });

            // Apply override
            ApplySolidFillOverride(ds, style);

            // The tag combines the kind and type, for example "pathway:driveway".
            CreateSiteElementParameters(ds, cubsObject, $"pathway:{pathType}");

            return ds;
        }

        /// <summary>
        /// Returns null when the polygon is missing, too small or degenerate, or when the extrusion
        /// fails.
        /// </summary>
        private Autodesk.Revit.DB.Element CreateZoneSolidFromPolygonExact(string zoneType, CubsObject zone)
        {
            string name = zone.Name ?? zoneType ?? "Zone";

            // ---- style/material map
            StyleValue style = TryGetZoneStyle(zone, zoneType);
            // Zones are 1 mm thick.
            double depthM = 0.001;
            UpsertMaterialMap($"Site-{zoneType}", null, style, MaterialMap);

            // ---- polygon (local)
            if (!TryGetZonePolygonLocal(zone, out List<Vector3> polyLocal))
                return null;

            if (polyLocal.Count < 3) return null;

            polyLocal = EnsureClosed(polyLocal);
            polyLocal = RemoveConsecutiveDuplicates(polyLocal, 0.000001f);
            // Four points after closing and de-duplication means at least three distinct vertices
            // plus the repeated first point.
            if (polyLocal.Count < 4) return null;

            // ---- transform to world
            var worldTx = FindWorldTransformForElement(zone);
            var txCopy = new Transform(worldTx.Position, worldTx.Rotation);

            List<Vector3> worldPts = polyLocal.Select(p => txCopy.TransformPoint(p)).ToList();

            // Force a flat base polygon at the minimum Z
            float minWorldZ = worldPts.Min(p => p.Z);
            for (int i = 0; i < worldPts.Count; i++)
                worldPts[i] = new Vector3(worldPts[i].X, worldPts[i].Y, minWorldZ);

            var pts = worldPts.Select(ToRevitXyz).ToList();
            if (pts.Count < 4) return null;

            // ---- CurveLoop (XY)
            var loop = new CurveLoop();
            // Each segment joins a point to the next one, ending at the closing point; segments
            // shorter than 0.0001 ft are skipped.
            for (int i = 0; i < pts.Count - 1; i++)
            {
                var a = pts[i];
                var b = pts[i + 1];
                if (a.DistanceTo(b) < 0.0001) continue;
                loop.Append(Line.CreateBound(a, b));
            }
            if (loop.NumberOfCurves() < 3) return null;

            double extrude = UnitUtils.ConvertToInternalUnits(depthM, UnitTypeId.Meters);

            var extrusion = GeometryCreationUtilities.CreateExtrusionGeometry(
                new List<CurveLoop> { loop }, XYZ.BasisZ, extrude);

            if (extrusion == null) return null;

            var cat = Category.GetCategory(RvtDocument, BuiltInCategory.OST_GenericModel);
            var ds = DirectShape.CreateElement(RvtDocument, cat.Id);
            ds.Name = name;

            // ---- host-aware lift
            if (pts != null && pts.Count > 0)
            {
                // The last point repeats the first, so it is left out; for a closed square of five
                // points only the first four are averaged into the XY midpoint.
                int count = Math.Max(1, pts.Count - 1);

                double sx = 0, sy = 0;
                for (int i = 0; i < count; i++) { sx += pts[i].X; sy += pts[i].Y; }

                var midXY = new XYZ(sx / count, sy / count, 0);
                double baseZ = pts[0].Z;

                // Only landscaping areas look up a host surface by their footprint
                double? hostTopZ = zoneType == "landscapingArea" ? TryGetHostTopZ_ByFootprint(midXY) : null;

                Logger.Info($"🧭 Zone host check: {name} | baseZ(m)={UnitUtils.ConvertFromInternalUnits(baseZ, UnitTypeId.Meters):F3} | hostTopZ(m)={(hostTopZ.HasValue ? UnitUtils.ConvertFromInternalUnits(hostTopZ.Value, UnitTypeId.Meters).ToString("F3") : "NULL")}");

                // Only lift if a host exists and its top differs from the base polygon
                if (hostTopZ.HasValue)
                {
                    // Example: base 2.00 m and host top 2.35 m give a delta of 0.35 m, above the
                    // 0.1 m threshold, so the solid rises 0.36 m and its base ends 1 cm above the
                    // host; a delta of 0.05 m leaves it in place.
                    double deltaZ = hostTopZ.Value - baseZ;

                    // 10 cm threshold to avoid near-zero/jitter
                    double eps = UnitUtils.ConvertToInternalUnits(0.1, UnitTypeId.Meters);

                    if (Math.Abs(deltaZ) > eps)
                    {
                        double extraLift = UnitUtils.ConvertToInternalUnits(0.01, UnitTypeId.Meters);
                        var overlift = Autodesk.Revit.DB.Transform.CreateTranslation(new XYZ(0, 0, deltaZ + extraLift));
                        // Only the solid is moved; pts keep their unlifted Z.
                        extrusion = SolidUtils.CreateTransformed(extrusion, overlift);
                        Logger.Info($"⬆️ Zone lifted: {name} | delta(m)={UnitUtils.ConvertFromInternalUnits(deltaZ, UnitTypeId.Meters):F3}");
                    }
                }
            }


            ds.SetShape(new List<GeometryObject> { extrusion });

            ApplySolidFillOverride(ds, style);
            CreateSiteElementParameters(ds, zone, zoneType);

            // pts.Count - 1 counts distinct vertices without the closing point.
            Logger.Info($"✅ Zone (POLY): {name} {zoneType} | pts={pts.Count - 1}");
            return ds;
        }
    }
}
