/*
 * Turns storey objects into Revit levels and floor plans, and provides point-list helpers for
 * building polygon loops. GenerateLevelPlanFromStorey finds or creates a Level and a floor plan
 * for a storey. It records both in LevelMap and PlanMap under the storey's Id.
 * DeleteExistingLevels reads LevelMap to decide which of the given level ids survive, and does
 * nothing while LevelMap is empty. The Vector3 helpers clean rings by a tolerance, and the XYZ
 * helpers read JSON points through a Transform, convert meters to internal units and build
 * CurveLoops oriented by signed area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Utils;
using Level = Autodesk.Revit.DB.Level;
using Line = Autodesk.Revit.DB.Line;
using Transform = brabedex.Models.CubsModel.CubsObject.Geometry.Primitives.Transform;

namespace brabedex.Services.Mapper.Factory
{
    public partial class RevitFactory
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Closes a ring by appending the first point when the first and last points are more than
        /// epsilon apart. It changes and returns the caller's list. Lists with fewer than three
        /// points come back untouched, and null gives a new empty list.
        /// </summary>
        private static List<Vector3> EnsureClosed(List<Vector3> pts, double tol)
        {
            if (pts == null) return new List<Vector3>();
            if (pts.Count < 3) return pts;
            // Flooring tol at 1e-9 keeps a zero or negative tolerance from making every distance
            // count as different.
            float epsilon = (float)Math.Max(tol, 1e-9);
            if ((pts[0] - pts[pts.Count - 1]).Length() > epsilon) pts.Add(pts[0]);
            return pts;
        }

        /// <summary>
        /// Each point is compared with the last kept point, not the previous input point. With
        /// epsilon 0.01 and x values 0, 0.006, 0.012, the 0.006 point is dropped but 0.012 is kept
        /// because it is 0.012 from 0.
        /// </summary>
        private static List<Vector3> RemoveDuplicateNeighbors(List<Vector3> pts, double tol)
        {
            if (pts == null) return new List<Vector3>();
            if (pts.Count < 2) return pts;
            float epsilon = (float)Math.Max(tol, 1e-9);
            var result = new List<Vector3>(pts.Count);
            result.Add(pts[0]);
            for (int i = 1; i < pts.Count; i++)
            {
                if ((pts[i] - result[result.Count - 1]).Length() > epsilon)
                    result.Add(pts[i]);
            }
            // If closed-equivalent (first==last), keep ring shape consistent
            if (result.Count >= 3 && (result[0] - result[result.Count - 1]).Length() <= epsilon)
                result[result.Count - 1] = result[0];
            return result;
        }

        /// <summary>
        /// Drops interior vertices where the path barely turns, working on a copy so the caller's
        /// list is not changed. The first and last points of the open sequence are always kept, so
        /// the vertex at the ring's start is never tested.
        /// </summary>
        private static List<Vector3> RemoveCollinearPoints(List<Vector3> pts, double tol)
        {
            if (pts == null) return new List<Vector3>();
            if (pts.Count < 3) return pts;
            float epsilon = (float)Math.Max(tol, 1e-9);

            // Work on an open copy (drop closure duplicate if present)
            var open = new List<Vector3>(pts);
            // Closure is only detected with at least four points, so a three-point list is treated
            // as an open triangle.
            bool wasClosed = open.Count >= 4 && (open[0] - open[open.Count - 1]).Length() <= epsilon;
            if (wasClosed) open.RemoveAt(open.Count - 1);
            // If dropping the closing duplicate leaves fewer than three points, they come back
            // open, since EnsureClosed leaves such lists as they are.
            if (open.Count < 3) return EnsureClosed(open, tol);

            var filtered = new List<Vector3>(open.Count);
            filtered.Add(open[0]);

            for (int i = 1; i < open.Count - 1; i++)
            {
                // prev is the last kept vertex, so after a drop the next point is measured from
                // the earlier corner rather than from the removed one.
                Vector3 prev = filtered[filtered.Count - 1];
                Vector3 cur = open[i];
                Vector3 next = open[i + 1];

                // Drop near-duplicate
                if ((cur - prev).Length() <= epsilon) continue;

                // Vectors
                Vector3 ab = cur - prev;
                Vector3 bc = next - cur;

                // Cross magnitude normalized by lengths
                float cross = Vector3.Cross(ab, bc).Length();
                // Flooring the denominator at epsilon avoids dividing by zero when next equals
                // cur. Example: ab=(1,0,0) and bc=(1,0.001,0) give cross 0.001 over about 1, so
                // sinTurn is about 0.001, and with epsilon 0.01 cur is dropped.
                float denom = Math.Max(epsilon, ab.Length() * bc.Length());
                float sinTurn = cross / denom;

                // If near-zero, 'cur' is collinear
                if (sinTurn <= epsilon)
                    continue;

                // Because only the sine is tested, a point where the path doubles back (a 180°
                // turn) also has a near-zero cross product and is dropped.
                filtered.Add(cur);
            }

            // Add last
            filtered.Add(open[open.Count - 1]);

            // Restore closure
            return EnsureClosed(filtered, tol);
        }

        public void GenerateLevelPlanFromStorey(CubsObject cubsObject)
        {
            // ----- inputs & indexes (compute first) -----
            var existingLevels = RvtDocument.GetAllLevels();
            // The Z of the storey's world position is used as the level elevation.
            var tf = FindWorldTransformForElement(cubsObject);

            // Elevation is given in meters
            var elevation = UnitUtils.ConvertToInternalUnits(tf.Position.Z, UnitTypeId.Meters);

            // A 1 mm tolerance converted to internal units, so levels at 3.0000 m and 3.0005 m
            // count as the same elevation.
            var elevationTolerance = UnitUtils.ConvertToInternalUnits(1, UnitTypeId.Millimeters);

            // 1) Prefer a level with the exact same NAME
            var level = existingLevels.FirstOrDefault(l =>
                            string.Equals(l.Name, cubsObject.Name, StringComparison.OrdinalIgnoreCase))
                        // 2) Else match by elevation
                        ?? existingLevels.FirstOrDefault(l =>
                            Math.Abs(l.Elevation - elevation) <= elevationTolerance);

            // ----- ensure Level -----
            if (level == null)
            {
                // Level.Create and the later ViewPlan.Create change the document, so this method
                // has to run inside an open transaction. Because the name is matched first, a
                // same-named level is reused even when its elevation differs from the storey's.
                level = Level.Create(RvtDocument, elevation);
                level.Name = cubsObject.Name;
                Logger.Info($"[LevelDedup] Created level '{level.Name}' at elevation {elevation}.");
            }
            else
            {
                Logger.Info($"[LevelDedup] Reusing existing level '{level.Name}' for storey '{cubsObject.Name}'.");
            }

            // ----- find/ensure ViewPlan -----
            var floorPlanType = RvtDocument.GetViewFamilyType(ViewFamily.FloorPlan);
            // All plan views are gathered once and then filtered in memory for both kinds of
            // match.
            var existingPlans = RvtDocument.GetAllElementsOfClass(typeof(ViewPlan))
                .Cast<ViewPlan>()
                .ToList();

            // Both matches only accept floor plans of this level, so a ceiling plan or a plan of
            // another level that shares the storey's name is not taken.
            var plan =
                // 1) Prefer a non-template floor plan of this level with the same NAME
                existingPlans.FirstOrDefault(p => !p.IsTemplate &&
                                                  p.ViewType == ViewType.FloorPlan &&
                                                  p.GenLevel?.Id == level.Id &&
                                                  string.Equals(p.Name, cubsObject.Name,
                                                      StringComparison.OrdinalIgnoreCase))
                // 2) Else a non-template plan that already uses this LEVEL
                ?? existingPlans.FirstOrDefault(p =>
                    !p.IsTemplate &&
                    p.ViewType == ViewType.FloorPlan &&
                    p.GenLevel != null &&
                    p.GenLevel.Id == level.Id);

            if (plan == null)
            {
                // The new plan uses the document's floor-plan view family type and takes the
                // storey's name.
                plan = ViewPlan.Create(RvtDocument, floorPlanType.Id, level.Id);
                plan.Name = cubsObject.Name;
                Logger.Info($"[LevelDedup] Created floor plan '{plan.Name}' for level '{level.Name}'.");

                // Sets the top clip plane 100 mm above the level. Any failure is swallowed, so the
                // plan still exists with its default view range.
                try
                {
                    var vr = plan.GetViewRange();
                    vr.SetOffset(PlanViewPlane.TopClipPlane,
                        UnitUtils.ConvertToInternalUnits(100, UnitTypeId.Millimeters));
                    plan.SetViewRange(vr);
                }
                catch
                {
                    /* ignore */
                }
            }
            else
            {
                Logger.Info(
                    $"[LevelDedup] Reusing existing floor plan '{plan.Name}' for level '{level.Name}'.");
            }

            // The colour scheme is applied to created and reused plans alike.
            AddColorSchemeToPlan(plan);
            // ----- maps -----
            LevelMap[cubsObject.Id] = level;
            // Both maps are keyed by storey Id, so a second call for the same Id replaces the
            // earlier entries.
            PlanMap[cubsObject.Id] = plan;
            
        }


        /// <summary>
        /// Deletes every id in existingLevels that no mapped storey uses, in a single Delete call.
        /// Existing levels reused by a storey are in LevelMap and so are kept. A failure is logged
        /// rather than thrown.
        /// </summary>
        public void DeleteExistingLevels(List<ElementId> existingLevels)
        {
            if (LevelMap.Count == 0)
            {
                Logger.Warn("DeleteExistingLevels skipped: no new levels were created.");
                return;
            }

            var keep = new HashSet<ElementId>(LevelMap.Values.Select(l => l.Id));
            var toDelete = existingLevels.Where(id => !keep.Contains(id)).ToList();
            if (toDelete.Count == 0) return;

            try
            {
                RvtDocument.Delete(toDelete);
            }
            catch (Exception ex)
            {
                Logger.Warn("DeleteExistingLevels failed: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Closes the list in place (1e-4 internal units) and computes the signed area with the
        /// shoelace sum. It reverses the points when a counterclockwise, positive-area ring is not
        /// wanted as an outer loop, or vice versa. Example: the square
        /// (0,0),(1,0),(1,1),(0,1),(0,0) has area +1, so it is kept as an outer loop and reversed
        /// as an inner one.
        /// </summary>
        internal static CurveLoop BuildCurveLoop(List<XYZ> pts, bool outer)
        {
            if (pts.Count >= 3 && pts[0].DistanceTo(pts[pts.Count - 1]) > 1e-4) pts.Add(pts[0]);
            double area = 0; for (int i = 0; i < pts.Count - 1; i++) area += pts[i].X * pts[i + 1].Y - pts[i + 1].X * pts[i].Y; area *= .5;
            // Reversing a closed list keeps its first and last points equal, so the second closure
            // check normally adds nothing.
            if ((area > 0) != outer) { pts.Reverse(); if (pts.Count >= 3 && pts[0].DistanceTo(pts[pts.Count - 1]) > 1e-4) pts.Add(pts[0]); }
            var loop = new CurveLoop();
            for (int i = 0; i < pts.Count - 1; i++) loop.Append(Line.CreateBound(pts[i], pts[i + 1]));
            return loop;
        }

        // ---------- geometry helpers ----------
        internal static XYZ ToRevitPoint(Vector3 v) =>
    new XYZ(UnitUtils.ConvertToInternalUnits(v.X, UnitTypeId.Meters),
            UnitUtils.ConvertToInternalUnits(v.Y, UnitTypeId.Meters),
            UnitUtils.ConvertToInternalUnits(v.Z, UnitTypeId.Meters));
        /// <summary>
        /// A missing x, y or z reads as 0. Values are cast to float, moved by tx, then converted
        /// from meters to internal units.
        /// </summary>
        private static XYZ ReadPoint(JToken pt, Transform tx)
        {
            var lx = pt["x"]?.Value<double>() ?? 0; var ly = pt["y"]?.Value<double>() ?? 0; var lz = pt["z"]?.Value<double>() ?? 0;
            var p = new Vector3((float)lx, (float)ly, (float)lz);
            var m = tx.TransformPoint(p);
            return new XYZ(UnitUtils.ConvertToInternalUnits(m.X, UnitTypeId.Meters),
                           UnitUtils.ConvertToInternalUnits(m.Y, UnitTypeId.Meters),
                           UnitUtils.ConvertToInternalUnits(m.Z, UnitTypeId.Meters));
        }
        private static List<XYZ> ReadPoints(JArray arr, Transform tx)
        {
            var list = new List<XYZ>();
            foreach (var pt in arr)
            {
                var xyz = ReadPoint(pt, tx);
                // Points closer than 1e-4 to the last kept point are skipped before the ring is
                // closed.
                if (list.Count == 0 || list[list.Count - 1].DistanceTo(xyz) >= 1e-4) list.Add(xyz);
            }
            if (list.Count >= 3 && list[0].DistanceTo(list[list.Count - 1]) > 1e-4) list.Add(list[0]);
            return list;
        }

        /// <summary>
        /// Needs at least four points, which is a closed triangle, or it returns an empty
        /// CurveLoop. It does not close the list itself, and it skips segments shorter than 1e-4 so
        /// that zero-length lines are never created.
        /// </summary>
        internal static CurveLoop XyzLoopToCurveLoop(List<XYZ> pts, bool outer)
        {
            if (pts.Count < 4) return new CurveLoop();
            double area = 0; for (int i = 0; i < pts.Count - 1; i++) area += pts[i].X * pts[i + 1].Y - pts[i + 1].X * pts[i].Y; area *= .5;
            if ((area > 0) != outer) { pts.Reverse(); if (pts.Count >= 3 && pts[0].DistanceTo(pts[pts.Count - 1]) > 1e-4) pts.Add(pts[0]); }
            var loop = new CurveLoop();
            for (int i = 0; i < pts.Count - 1; i++)
            {
                var a = pts[i]; var b = pts[i + 1];
                if (a.DistanceTo(b) < 1e-4) continue;
                loop.Append(Line.CreateBound(a, b));
            }
            return loop;
        }


        internal static XYZ ToRevitXyz(Vector3 v) => new XYZ(UnitUtils.ConvertToInternalUnits(v.X, UnitTypeId.Meters), UnitUtils.ConvertToInternalUnits(v.Y, UnitTypeId.Meters), UnitUtils.ConvertToInternalUnits(v.Z, UnitTypeId.Meters));

        /// <summary>
        /// Transforms a local point with txCopy and converts the result from meters to internal
        /// units through ToRevitXyz.
        /// </summary>
        private static XYZ ApplyChainTransform(double x, double y, double z, ref Transform txCopy)
        {
            var p = new Vector3((float)x, (float)y, (float)z);
            var m = txCopy.TransformPoint(p);
            return ToRevitXyz(m);
        }

        /// <summary>
        /// A plain holder for a footprint point list, a top Z value and a host type string.
        /// </summary>
        private sealed class HostInfo
        {
            public List<XYZ> Footprint;
            public double TopZ;
            public string HostType;
        }
    }

    public class SpatialGeoData
    {
        public CurveArray Outline { get; set; }

        public UV Center { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// The center comes from VisualCenterFinder run on the outline, keeping only its X and Y.
        /// </summary>
        public SpatialGeoData(CurveArray crvArr, double height)
        {
            Outline = crvArr;
            var outlineCenter = VisualCenterFinder.Execute(crvArr);
            Center = new UV(outlineCenter.X, outlineCenter.Y);
            Height = height;
        }

        /// <summary>
        /// Uses a center supplied by the caller instead of computing one from the outline.
        /// </summary>
        public SpatialGeoData(CurveArray crvArr, UV center, double height)
        {
            Outline = crvArr;
            Center = center;
            Height = height;
        }
    }
}
