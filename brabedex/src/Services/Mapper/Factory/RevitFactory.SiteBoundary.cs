/*
 * Builds site boundary geometry from the siteBoundary polyline of a "criteria" element, whose
 * points are placed by that element's world position and rotation. One path keeps the points in
 * meters as a closed polygon, so ShouldUseRawSpatialFootprint can test footprint centroids against
 * it by ray casting and choose between raw and transformed footprints. The other path converts the
 * points to Revit internal units and extrudes them into a thin red DirectShape in the active view.
 * A separate helper builds a rigid rotate-and-move transform between two point lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using NLog;
using brabedex.Dtos;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.CubsModel.CubsObject.Geometry.Primitives;
using Transform = brabedex.Models.CubsModel.CubsObject.Geometry.Primitives.Transform;

namespace brabedex.Services.Mapper.Factory
{
    public partial class RevitFactory
    {
        // ------------------------------------------------------------
        // Rigid 2D align transform (asset local footprint -> world)
        // ------------------------------------------------------------
        private Autodesk.Revit.DB.Transform Compute2DRigidAlign(List<XYZ> src, List<XYZ> dst)
        {
            // do not modify original lists
            int srcN = (src.Count > 1 && src[0].DistanceTo(src[src.Count - 1]) < 1e-6) ? src.Count - 1 : src.Count;
            int dstN = (dst.Count > 1 && dst[0].DistanceTo(dst[dst.Count - 1]) < 1e-6) ? dst.Count - 1 : dst.Count;

            // centroid
            XYZ sCentroid = XYZ.Zero;
            for (int i = 0; i < srcN; i++) sCentroid += src[i];
            sCentroid /= srcN;

            XYZ dCentroid = XYZ.Zero;
            for (int i = 0; i < dstN; i++) dCentroid += dst[i];
            dCentroid /= dstN;

            // dominant edge directions
            XYZ sDir = (src[1] - src[0]).Normalize();
            XYZ dDir = (dst[1] - dst[0]).Normalize();

            double srcAngle = Math.Atan2(sDir.Y, sDir.X);
            double dstAngle = Math.Atan2(dDir.Y, dDir.X);

            // Example: a source edge along +X (angle 0) and a destination edge along +Y (angle
            // π/2) give a quarter turn counterclockwise.
            double angle = dstAngle - srcAngle;

            var rot = Autodesk.Revit.DB.Transform.CreateRotation(XYZ.BasisZ, angle);
            var toOrigin = Autodesk.Revit.DB.Transform.CreateTranslation(-sCentroid);
            var toWorld = Autodesk.Revit.DB.Transform.CreateTranslation(dCentroid);

            // Composed right to left: a point is moved so the source centroid sits at the origin,
            // turned about Z, then moved onto the destination centroid. No scaling is applied, so
            // the footprint keeps its size.
            return toWorld.Multiply(rot).Multiply(toOrigin);
        }

        // ------------------------------------------------------------
        // 2D point-in-polygon (XY) with ray casting
        // polygon must be closed (first==last) or at least 3+ points
        // ------------------------------------------------------------
        private static bool PointInPolygonXY(System.Numerics.Vector3 p, List<System.Numerics.Vector3> polyClosed)
        {
            bool inside = false;
            int n = polyClosed.Count;
            // The polygon must repeat its first point at the end, so a closed triangle is the
            // smallest valid input at 4 points; anything shorter counts as outside.
            if (n < 4) return false;

            // j starts at n-2 so the repeated closing point is skipped and the first edge joins
            // the last real vertex to vertex 0; for a closed square of 5 points the edges are
            // (3,0), (0,1), (1,2), (2,3).
            for (int i = 0, j = n - 2; i < n - 1; j = i++)
            {
                var pi = polyClosed[i];
                var pj = polyClosed[j];

                // An edge counts as crossed when it straddles the horizontal line through p and
                // meets that line to the right of p; an odd number of crossings means inside. The
                // tiny term in the divisor avoids dividing by exactly zero.
                bool intersect =
                    (pi.Y > p.Y) != (pj.Y > p.Y) &&
                    (p.X < (pj.X - pi.X) * (p.Y - pi.Y) / ((pj.Y - pi.Y) + 1e-12f) + pi.X);

                if (intersect) inside = !inside;
            }

            return inside;
        }

        private static System.Numerics.Vector3 PolygonCentroidXY(List<System.Numerics.Vector3> ptsClosed)
        {
            if (ptsClosed == null || ptsClosed.Count == 0)
                return System.Numerics.Vector3.Zero;

            int n = ptsClosed.Count;
            if (n > 1 && (ptsClosed[0] - ptsClosed[ptsClosed.Count - 1]).Length() < 1e-6f)
                n--; // exclude duplicate last point for closed polygon

            if (n <= 0) return System.Numerics.Vector3.Zero;

            // This is a plain vertex average, not an area-weighted centroid, so clustered vertices
            // pull it toward them. Example: (0,0),(2,0),(2,2),(0,2) plus the closing point gives
            // (1,1,0).
            float sx = 0, sy = 0, sz = 0;
            for (int i = 0; i < n; i++)
            {
                sx += ptsClosed[i].X;
                sy += ptsClosed[i].Y;
                sz += ptsClosed[i].Z;
            }

            return new System.Numerics.Vector3(sx / n, sy / n, sz / n);
        }

        // ------------------------------------------------------------
        // Try extract SiteBoundary criteria polyline in meters
        // (same approach as CreateSiteBoundaryOutlineFromCriteria,
        // but returns CUBS points for checks, not final Revit XYZ)
        // ------------------------------------------------------------
        private List<System.Numerics.Vector3> TryGetSiteBoundaryLocalPolygon()
        {
            try
            {
                // A null Elements list is treated as empty. The first element with Nature
                // "criteria" (any case) and a JArray at siteBoundary.value is used.
                var siteBoundaryObj = (CubsModel.Elements ?? new List<CubsObject>())
                    .FirstOrDefault(e =>
                        string.Equals(e.Nature, "criteria", StringComparison.OrdinalIgnoreCase) &&
                        ((e.Criteria as dynamic)?["siteBoundary"]?["value"] as Newtonsoft.Json.Linq.JArray) != null
                    );

                var siteBoundaryArr = (siteBoundaryObj?.Criteria as dynamic)?["siteBoundary"]?["value"] as Newtonsoft.Json.Linq.JArray;
                // Fewer than three raw points cannot enclose an area.
                if (siteBoundaryArr == null || siteBoundaryArr.Count < 3)
                    return null;

                // Placed with the criteria's world position and rotation, as the outline builder
                // places it, so it compares with transformed footprints.
                var criteriaWorldTx = FindWorldTransformForElement(siteBoundaryObj);
                var siteCriteriaTx = new Transform(criteriaWorldTx.Position, criteriaWorldTx.Rotation);

                var pts = new List<System.Numerics.Vector3>();
                foreach (var v in siteBoundaryArr)
                {
                    // The lowercase key is read first, then the uppercase one; a missing
                    // coordinate becomes 0. Values stay in meters here.
                    float x = (float)(v["x"]?.Value<double?>() ?? v["X"]?.Value<double?>() ?? 0);
                    float y = (float)(v["y"]?.Value<double?>() ?? v["Y"]?.Value<double?>() ?? 0);
                    float z = (float)(v["z"]?.Value<double?>() ?? v["Z"]?.Value<double?>() ?? 0);
                    pts.Add(siteCriteriaTx.TransformPoint(new System.Numerics.Vector3(x, y, z)));
                }

                pts = RemoveDuplicateNeighbors(pts, Constants.TOLERANCE);
                pts = EnsureClosed(pts, Constants.TOLERANCE);

                // A closed triangle (4 points) is the minimum PointInPolygonXY accepts.
                return pts.Count >= 4 ? pts : null;
            }
            catch
            {
                // Any failure in lookup, dynamic access or parsing gives null, which callers treat
                // as having no site boundary.
                return null;
            }
        }

        // ------------------------------------------------------------
        // Decide raw vs transformed footprint safety
        // If transformed footprint lands outside site polygon,
        // but raw footprint is inside site polygon, prefer local pts.
        // ------------------------------------------------------------
        private bool ShouldUseRawSpatialFootprint(CubsObject cubsObject, List<System.Numerics.Vector3> localPtsClosed, Transform fullTx)
        {
            if (cubsObject == null || localPtsClosed == null || localPtsClosed.Count < 4)
                return false;

            // Only for spatial nodes that are site-aligned
            bool isSpatial =
                string.Equals(cubsObject.Type, "storey", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cubsObject.Type, "building", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cubsObject.Type, "apartmentConfiguration", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cubsObject.Type, "basement", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(cubsObject.Type, "podium", StringComparison.OrdinalIgnoreCase);

            if (!isSpatial) return false;

            // The site polygon is rebuilt from the criteria data on every call.
            var siteLocal = TryGetSiteBoundaryLocalPolygon();
            if (siteLocal == null || siteLocal.Count < 4)
                return false;

            try
            {
                // Raw local centroid (XY only)
                var rawCtr = PolygonCentroidXY(localPtsClosed);

                // Transformed footprint centroid
                var txPts = localPtsClosed.Select(p => fullTx.TransformPoint(p)).ToList();
                var txCtr = PolygonCentroidXY(txPts);

                // Raw local points are tested as if already in world coordinates, against the same
                // world-placed site polygon as the transformed ones. Only centroids are compared,
                // so a footprint may still cross the boundary.
                bool rawInside = PointInPolygonXY(rawCtr, siteLocal);
                bool txInside = PointInPolygonXY(txCtr, siteLocal);

                // Main rule:
                // if raw lands in site boundary, but transformed lands outside -> use raw
                if (rawInside && !txInside)
                {
                    Logger.Info($"[SpatialTX] Using RAW footprint for {cubsObject.Type} {cubsObject.Name ?? cubsObject.Id.ToString()} because raw centroid is inside site and transformed centroid is outside.");
                    return true;
                }

                // If raw is outside but transformed is inside -> keep transformed (intended)
                if (!rawInside && txInside)
                    return false;

                // Both inside: use raw when the transform would still move or rotate the footprint
                var txNeedsMove = (Math.Abs(fullTx.Position.X) > 0.01f ||
                                   Math.Abs(fullTx.Position.Y) > 0.01f ||
                                   Math.Abs(fullTx.Position.Z) > 0.01f ||
                                   fullTx.Rotation != System.Numerics.Quaternion.Identity);

                // The earlier returns mean that rawInside here implies both centroids are inside.
                if (rawInside && txNeedsMove)
                {
                    Logger.Info($"[SpatialTX] Using RAW footprint for {cubsObject.Type} {cubsObject.Name ?? cubsObject.Id.ToString()} because footprint already lies inside site before transform.");
                    return true;
                }
            }
            catch
            {
                // ignore, fallback to existing behavior
            }

            // Reached when both centroids are outside, when both are inside with a near-zero
            // transform, or after an exception; the transformed footprint is kept.
            return false;
        }
        
        private Element CreateBoundaryDirectShapeFromLoop(List<XYZ> pts, string name)
        {
            // The loop is expected to be closed (last point repeats the first), so a triangle
            // needs 4 points.
            if (pts == null || pts.Count < 4) return null;

            var loop = new CurveLoop();
            for (int i = 0; i < pts.Count - 1; i++)
            {
                // Segments shorter than 1e-4 internal units are skipped rather than added as
                // degenerate lines.
                if (pts[i].DistanceTo(pts[i + 1]) < 1e-4) continue;
                loop.Append(Line.CreateBound(pts[i], pts[i + 1]));
            }
            // Fewer than three curves cannot bound an area for extrusion.
            if (loop.NumberOfCurves() < 3) return null;

            // The outline is extruded 1 mm upward, because DirectShape needs a solid rather than
            // bare curves.
            double boundaryThicknessInternal = UnitUtils.ConvertToInternalUnits(0.001, UnitTypeId.Meters);

            var solid = GeometryCreationUtilities.CreateExtrusionGeometry(
            new List<CurveLoop> { loop },
            XYZ.BasisZ,
            boundaryThicknessInternal
            );
            if (solid == null) return null;

            Category boundaryCat = Category.GetCategory(RvtDocument, BuiltInCategory.OST_GenericModel);
            // Creating a DirectShape changes the document, so the Revit API requires an open
            // transaction here.
            DirectShape ds = DirectShape.CreateElement(RvtDocument, boundaryCat.Id);
            ds.Name = name;

            ds.SetShape(new List<GeometryObject> { solid });

            // Optional: make it visually distinct in 3D
            try
            {
                // Overrides apply only to the active view. A failure is only logged, and the shape
                // is still returned.
                var ogs = new OverrideGraphicSettings();
                var red = new Color(180, 0, 0);
                ogs.SetProjectionLineColor(red);
                ogs.SetCutLineColor(red);
                ogs.SetProjectionLineWeight(8);
                ogs.SetCutLineWeight(8);
                ogs.SetSurfaceTransparency(95);
                RvtDocument.ActiveView.SetElementOverrides(ds.Id, ogs);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Failed to apply boundary overrides");
            }

            return ds;
        }

        private Element CreateSiteBoundaryOutlineFromCriteria(CubsObject criteriaObj)
        {
            // Example: a criteria named "Lot A" gives "Lot A (Boundary)"; a null name gives "Site
            // Boundary (Boundary)".
            string siteBoundaryName = (criteriaObj.Name ?? "Site Boundary") + " (Boundary)";

            var siteBoundaryArr = (criteriaObj.Criteria as dynamic)?["siteBoundary"]?["value"] as Newtonsoft.Json.Linq.JArray;
            if (siteBoundaryArr == null || siteBoundaryArr.Count < 3)
            {
                Logger.Warn($"❌ SiteBoundary polyline missing in criteria: {criteriaObj.Name}");
                return null;
            }

            var criteriaWorldTx = FindWorldTransformForElement(criteriaObj);
            var siteCriteriaTx = new Transform(criteriaWorldTx.Position, criteriaWorldTx.Rotation);

            var criteriaPts = new List<XYZ>();
            foreach (var v in siteBoundaryArr)
            {
                // Only lowercase keys are read here, and unlike TryGetSiteBoundaryLocalPolygon
                // there is no catch around parsing.
                double x = v["x"]?.Value<double>() ?? 0;
                double y = v["y"]?.Value<double>() ?? 0;
                double z = v["z"]?.Value<double>() ?? 0;

                var p = siteCriteriaTx.TransformPoint(new Vector3((float)x, (float)y, (float)z));
                // Meters are converted to Revit internal feet, so 1 m becomes about 3.2808.
                criteriaPts.Add(new XYZ(
                    UnitUtils.ConvertToInternalUnits(p.X, UnitTypeId.Meters),
                    UnitUtils.ConvertToInternalUnits(p.Y, UnitTypeId.Meters),
                    UnitUtils.ConvertToInternalUnits(p.Z, UnitTypeId.Meters)
                ));
            }

            // The first point is appended when the gap exceeds 1e-4, so the loop builder's last
            // segment returns to the start.
            if (criteriaPts.Count >= 3 && criteriaPts[0].DistanceTo(criteriaPts[criteriaPts.Count - 1]) > 1e-4)
                criteriaPts.Add(criteriaPts[0]);

            // The closing point is subtracted, so the logged count is the number of distinct
            // vertices.
            Logger.Info($"✅ SiteBoundary RAW created: {criteriaObj.Name} | pts={criteriaPts.Count - 1}");
            return CreateBoundaryDirectShapeFromLoop(criteriaPts, siteBoundaryName);
        }
    }
}
