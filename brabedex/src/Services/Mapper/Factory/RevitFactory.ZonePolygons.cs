/*
 * Reads site-zone data from CubsObject instances: it picks a display style, extracts a polygon
 * outline as System.Numerics vectors, tidies point lists and recognizes site-boundary objects. The
 * style and polygon lookups first try the typed primary geometry, then fall back to the dynamic
 * criteria JSON. Exceptions at each stage are swallowed, so malformed data yields the next
 * fallback instead of a throw. If RemoveConsecutiveDuplicates snaps the last point onto the first,
 * a later EnsureClosed on that list finds a zero gap and appends nothing.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using brabedex.Models;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.CubsModel.CubsObject.Geometry;
using brabedex.Services.Mapper.Factory;
using SystemData = System.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows.Controls;
using Level = Autodesk.Revit.DB.Level;
using Line = Autodesk.Revit.DB.Line;
using Parameter = Autodesk.Revit.DB.Parameter;
using Point = Autodesk.Revit.DB.Point;
using View = Autodesk.Revit.DB.View;
using brabedex.Dtos;

namespace brabedex.Services.Mapper.Factory
{
    public partial class RevitFactory
    {
        // ── SITE ZONES LOCAL GEOMETRY ─────────────────────────────────────

        private static StyleValue TryGetZoneStyle(CubsObject zone, string zoneType)
        {
            // 1) Prefer the style embedded in the primary geometry
            try
            {
                // The `as` cast gives null for any other style type, which falls through to the
                // criteria lookup.
                var styleWrap = zone?.Geometry?.Primary?.Style as Style;
                if (styleWrap?.Value != null) return styleWrap.Value;
            }
            catch { }

            // 2) Fallback: read criteria.geometry.value.style.value
            try
            {
                // Dynamic indexing on the criteria object can throw at runtime; the catch below
                // turns that into the palette fallback.
                dynamic crit = zone?.Criteria;
                var val = crit?["geometry"]?["value"]?["style"]?["value"];
                if (val != null)
                {
                    var parsed = val.ToObject<StyleValue>();
                    // A parsed style is used only if it has at least three colour components;
                    // otherwise the hard-coded palette for the zone type applies.
                    if (parsed?.Color != null && parsed.Color.Count >= 3) return parsed;
                }
            }
            catch { }

            // 3) Last-resort palette
            return zoneType switch
            {
                "buildZone" => new StyleValue { Color = new List<double> { 0.0, 0.8, 0.0 }, Opacity = 0.3 },
                "noBuildZone" => new StyleValue { Color = new List<double> { 0.8, 0.0, 0.0 }, Opacity = 0.3 },
                "landscapingArea" => new StyleValue { Color = new List<double> { 0.475, 0.639, 0.475 }, Opacity = 0.5 },
                _ => new StyleValue { Color = new List<double> { 0.2, 0.4, 0.8 }, Opacity = 0.5 },
            };
        }



        /// <summary>
        /// Returns true only with three or more points; on false, points is still the empty list
        /// created first, because every assignment happens after ToList completes.
        /// </summary>
        private bool TryGetZonePolygonLocal(CubsObject zone, out List<System.Numerics.Vector3> points)
        {
            points = new List<System.Numerics.Vector3>();

            try
            {
                // 0) Primary is Polyline3d with Points
                if (zone.Geometry?.Primary != null)
                {
                    // Polyline3d + Points
                    if (zone.Geometry.Primary.Type == brabedex.Models.CubsModel.CubsObject.Geometry.GeometryType.Polyline3d
                        && zone.Geometry.Primary.Value is brabedex.Models.CubsModel.CubsObject.Geometry.Polyline pl
                        && pl.Points != null
                        && pl.Points.Count >= 3)
                    {
                        points = pl.Points
                            .Select(p => new System.Numerics.Vector3(p.X, p.Y, p.Z))
                            .ToList();
                        return true;
                    }

                    // Polyline2d + JArray value (x/y only) -> assume z=0
                    if (zone.Geometry.Primary.Type.ToString().Equals("Polyline2d", StringComparison.OrdinalIgnoreCase)
                        && (zone.Geometry.Primary.Value is JArray pointArray)
                        && pointArray.Count >= 3)
                    {
                        points = pointArray.Select(t => new System.Numerics.Vector3(
                            t["x"]?.Value<float>() ?? 0f,
                            t["y"]?.Value<float>() ?? 0f,
                            0f)).ToList();
                        return true;
                    }
                }
            }
            catch { /* fall through */ }

            // 1) Legacy path: read criteria.geometry.value
            try
            {
                // Legacy shape: criteria.geometry.value must be a JObject, or the method gives up
                // without trying other shapes.
                dynamic crit = zone.Criteria;
                var jobj = crit?["geometry"]?["value"] as JObject;
                if (jobj == null) return false;

                // Tries "points", then "profile.performance.outerLoop", then "outerLoop"; the
                // first token that is a JArray wins, even if it has too few points.
                var arr = jobj.SelectToken("points") as JArray
                       ?? jobj.SelectToken("profile.performance.outerLoop") as JArray
                       ?? jobj.SelectToken("outerLoop") as JArray;

                if (arr == null || arr.Count < 3) return false;

                points = arr.Select(pt => new System.Numerics.Vector3(
                    pt["x"]?.Value<float>() ?? 0f,
                    pt["y"]?.Value<float>() ?? 0f,
                    pt["z"]?.Value<float>() ?? 0f)).ToList();

                return true;
            }
            catch { return false; }
        }

        // ── local helpers ─────────────────────────────────────────────────
        private static List<System.Numerics.Vector3> RemoveConsecutiveDuplicates(
                   List<System.Numerics.Vector3> pts, float eps)
        {
            // Lists shorter than two are returned as the same instance; otherwise a new list is
            // built.
            if (pts.Count < 2) return pts;
            var outPts = new List<System.Numerics.Vector3>(pts.Count);
            outPts.Add(pts[0]);
            for (int i = 1; i < pts.Count; i++)
            {
                // Compares with the last kept point, not the previous input point. With eps 0.01
                // and x values 0, 0.006, 0.012, the 0.006 point is dropped and 0.012 is kept.
                if ((pts[i] - outPts[outPts.Count - 1]).Length() > eps)
                    outPts.Add(pts[i]);
            }
            // A last point within eps of the first is replaced by an exact copy, so the ring
            // closes without a tiny closing edge.
            if (outPts.Count >= 3 &&
                (outPts[0] - outPts[outPts.Count - 1]).Length() <= eps)
                outPts[outPts.Count - 1] = outPts[0];
            return outPts;
        }

        /// <summary>
        /// Mutates and returns the caller's list; lists of fewer than three points are left
        /// unchanged.
        /// </summary>
        private static List<System.Numerics.Vector3> EnsureClosed(List<System.Numerics.Vector3> pts)
        {
            if (pts.Count < 3) return pts;
            // Appends the first point only when the gap is over 1e-6, so a list that already ends
            // on its start gets no duplicate.
            if ((pts[0] - pts[pts.Count - 1]).Length() > 1e-6f)
                pts.Add(pts[0]);
            return pts;
        }




        /// <summary>
        /// Matches planningEnvelope or siteBoundary types whose nature is spatial, ignoring case,
        /// then falls back to the name.
        /// </summary>
        private static bool IsSiteBoundaryElement(CubsObject o)
        {
            if (o == null) return false;

            // By type/nature (robust)
            if (string.Equals(o.Type, "planningEnvelope", StringComparison.OrdinalIgnoreCase) &&
                string.Equals(o.Nature, "spatial", StringComparison.OrdinalIgnoreCase))
                return true;

            if (string.Equals(o.Type, "siteBoundary", StringComparison.OrdinalIgnoreCase) &&
                string.Equals(o.Nature, "spatial", StringComparison.OrdinalIgnoreCase))
                return true;

            // Fall back by name
            var n = (o.Name ?? "").Trim();
            // The name test ignores type and nature; surrounding whitespace is trimmed before the
            // prefix check.
            if (n.StartsWith("Planning Envelope", StringComparison.OrdinalIgnoreCase)) return true;



            return false;

        }
    }
}
