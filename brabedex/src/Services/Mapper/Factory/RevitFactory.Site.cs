/*
 * Turns site objects of the CUBS model into Revit elements, with CreateSiteElement choosing a
 * builder from each object's Type, Nature, facets and geometry. Driveways become a tessellated
 * DirectShape, or else a Floor traced from the largest face loop of their faceted brep. Generic
 * surfaces and parking lots share one path: a local outer loop is read from the typed model or
 * from raw JSON, then CreateThinSiteSurface places it in the world, flattens it to its lowest Z
 * and extrudes a 1 mm Generic Model solid. Every builder creates elements in RvtDocument and
 * registers colors in MaterialMap, so Revit requires these calls to run inside a transaction that
 * is already open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.CubsModel.CubsObject.Geometry;
using brabedex.Models.CubsModel.CubsObject.Geometry.Primitives;
using Type = System.Type;
using Unit = brabedex.Models.CubsModel.CubsObject.Geometry.Unit;
using Transform = brabedex.Models.CubsModel.CubsObject.Geometry.Primitives.Transform;
using Line = Autodesk.Revit.DB.Line;

namespace brabedex.Services.Mapper.Factory;

public partial class RevitFactory
{
    /// <summary>
    /// Create a driveway as a Floor. Uses the largest outer loop of the faceted-brep faces
    /// as outline and its inner loops as holes.
    /// </summary>
    private Element? CreateDrivewayFloorFallback(CubsObject driveway)
    {
        // Any exception in this method is logged and turned into a null result, so the caller only
        // sees success or null.
        try
        {
            if (driveway.Geometry?.Primary?.Value is not FacetedBrep fb || fb.Faces is not { Count: > 0 })
            {
                Logger.Warn("Driveway fallback: FacetedBrep missing/empty");
                return null;
            }

            // Pick the face with the largest outer loop
            var tx = FindWorldTransform(driveway.Id);
            // Face points are placed with the object's world transform and then converted from
            // this unit to Revit XYZ, so areas compare in Revit units.
            var unit = driveway.Geometry.Primary.Unit;

            List<XYZ>? bestLoop = null;
            List<List<XYZ>> holes = [];
            // Starts at zero, so a face whose area is zero is never picked and bestLoop stays
            // null.
            double bestArea = 0;

            foreach (var face in fb.Faces)
            {
                var pts = face.OuterLoop?.Points?
                    .Select(p => CubsGeometryToRevit.ToRevit(tx.TransformPoint(p), unit))
                    .ToList();
                // Faces with fewer than three points cannot enclose an area and are skipped.
                if (pts == null || pts.Count < 3)
                    continue;

                // Close if needed
                if (pts[0].DistanceTo(pts[^1]) > 1e-4)
                    pts.Add(pts[0]);

                // Signed area (XY shoelace)
                double a = 0;
                // Sums the cross terms over consecutive pairs; because the loop is closed, the
                // last pair wraps back to the start. For the unit square
                // (0,0),(1,0),(1,1),(0,1),(0,0) the terms are 0, 1, 1, 0, so a = 2 × 0.5 = 1. Z is
                // ignored, so a face standing vertically gives an area near zero.
                for (var i = 0; i < pts.Count - 1; i++)
                    a += pts[i].X * pts[i + 1].Y - pts[i + 1].X * pts[i].Y;
                a *= 0.5;
                var area = Math.Abs(a);

                // Only a strictly larger face wins, so when two faces have the same area the
                // earlier one is kept.
                if (area <= bestArea)
                    continue;
                bestArea = area;
                bestLoop = pts;
                // Holes are reset whenever a new best face wins, so only the inner loops of the
                // final winner are kept.
                holes = [];
                if (face.InnerLoops == null)
                    continue;
                foreach (var hole in face.InnerLoops)
                {
                    var hpts = hole?.Points?
                        .Select(p => CubsGeometryToRevit.ToRevit(tx.TransformPoint(p), unit))
                        .ToList();
                    // Holes are closed and filtered by the same rules as outer loops.
                    if (hpts == null || hpts.Count < 3)
                        continue;
                    if (hpts[0].DistanceTo(hpts[^1]) > 1e-4)
                        hpts.Add(hpts[0]);
                    holes.Add(hpts);
                }
            }


            // A closed triangle has four points, so any valid closed outer loop has more than
            // three.
            if (bestLoop is not { Count: > 3 })
            {
                Logger.Warn("Driveway fallback: could not find a valid outer loop");
                return null;
            }

            // Outer loop first, holes as inner loops
            var loops = new List<CurveLoop> { XyzLoopToCurveLoop(bestLoop, true) };
            // The outer loop goes first in the list and the holes follow, each converted with the
            // other flag value.
            foreach (var h in holes)
            {
                if (h == null || h.Count < 3)
                    continue;
                loops.Add(XyzLoopToCurveLoop(h, false));
            }

            // Uses the level with the lowest elevation, or creates a level at elevation 0 when the
            // document has none.
            var level = new FilteredElementCollector(RvtDocument)
                           .OfClass(typeof(Level))
                           .Cast<Level>().OrderBy(l => l.Elevation).FirstOrDefault()
                    ?? Level.Create(RvtDocument, 0);
            // Takes whichever floor type the collector returns first; no particular type is
            // chosen.
            var floorType = new FilteredElementCollector(RvtDocument)
                .OfClass(typeof(FloorType)).Cast<FloorType>().FirstOrDefault();
            if (floorType == null)
            {
                Logger.Warn("Driveway fallback: no FloorType found in document");
                return null;
            }

            // Revit treats the first curve loop as the boundary and the later loops as openings.
            var floor = Floor.Create(RvtDocument, loops, floorType.Id, level.Id);
            // A floor instance cannot be renamed; a refusal leaves the floor unnamed but kept.
            try { floor.Name = driveway.Name ?? "Driveway"; }
            catch (Exception ex) { Logger.Warn(ex, "Driveway fallback: the floor keeps its type's name"); }
            // The floor is returned even when renaming fails, and it gets the same site parameters
            // as the DirectShape path.
            CreateSiteElementParameters(floor, driveway, "pathway:driveway");
            return floor;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Driveway fallback failed: {ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// Driveway as spatial geometry: tessellated into a DirectShape, or a floor
    /// from the face loops when tessellation yields nothing.
    /// </summary>
    private Element? CreateDrivewayFromGeometry(CubsObject driveway)
    {
        // Stays null when tessellation throws, so the floor fallback is tried below.
        IList<GeometryObject>? geometry = null;
        try
        {
            geometry = CreateRevitGeometry(driveway);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Driveway tessellation failed for {driveway.Id}: {ex.Message}");
        }

        // Null and an empty list both lead to the floor fallback.
        if (geometry is { Count: > 0 })
        {
            // A fixed color with its components in the 0 to 1 range is registered under the
            // "Site-driveway" key before the shape takes it.
            var cubsStyle = new StyleValue { Color = [0.35, 0.30, 0.25], Opacity = 1.0 };
            UpsertMaterialMap("Site-driveway", null, cubsStyle, MaterialMap);

            var category = Category.GetCategory(RvtDocument, BuiltInCategory.OST_GenericModel);
            var ds = DirectShape.CreateElement(RvtDocument, category.Id);
            ds.Name = driveway.Name ?? "Driveway";
            ds.SetShape(geometry);

            // The object's own style override is tried first, and the fixed solid fill is applied
            // after it.
            TryApplyStyleOverride(ds, driveway);
            ApplySolidFillOverride(ds, cubsStyle);
            CreateSiteElementParameters(ds, driveway, "pathway:driveway");
            return ds;
        }

        // Try the loop fallback
        var fallback = CreateDrivewayFloorFallback(driveway);
        if (fallback != null)
        {
            return fallback;
        }

        Logger.Warn($"❌ Driveway could not be created (tessellation failed and fallback failed).");
        return null;
    }

    /// <summary>
    /// Create a site element.
    /// </summary>
    /// <param name="cubsObject"></param>
    /// <returns></returns>
    public Element? CreateSiteElement(CubsObject cubsObject)
    {
        // The checks below run in order and the first match returns, so an object that fits
        // several rules takes the earliest builder.
        Logger.Info($"🔥 CreateSiteElement: {cubsObject.Type} {cubsObject.Id}");

        // Driveways
        if (string.Equals(cubsObject.Type, "driveway", StringComparison.OrdinalIgnoreCase)
            && string.Equals(cubsObject.Nature, "spatial", StringComparison.OrdinalIgnoreCase))
        {
            return CreateDrivewayFromGeometry(cubsObject);
        }

        // Pathway criteria are matched by type before the siteBoundary check, so they never reach
        // the boundary outline even when they carry boundary points.
        if (string.Equals(cubsObject.Type, "pathwayCriteria", StringComparison.OrdinalIgnoreCase)
            && string.Equals(cubsObject.Nature, "criteria", StringComparison.OrdinalIgnoreCase))
        {
            return CreatePathwayCriteria(cubsObject);
        }

        // Any criteria object whose siteBoundary value is an array of at least three entries
        // becomes a boundary outline, whatever its Type.
        if (string.Equals(cubsObject.Nature, "criteria", StringComparison.OrdinalIgnoreCase)
            && (cubsObject.Criteria?["siteBoundary"]?["value"] as JArray) is { Count: >= 3 })
        {
            // "criteria" is inconclusive; this path checks for flat siteBoundary data
            return CreateSiteBoundaryOutlineFromCriteria(cubsObject);
        }

        // Site boundary from planning envelope geometry (spatial)
        if (string.Equals(cubsObject.Type, "planningEnvelope", StringComparison.OrdinalIgnoreCase)
            && string.Equals(cubsObject.Nature, "spatial", StringComparison.OrdinalIgnoreCase))
        {
            return CreateSiteBoundaryFromPlanningEnvelope(cubsObject);
        }

        // Site boundary from planning envelope criteria (outerLoop in DSL/facets)
        if (string.Equals(cubsObject.Type, "planningEnvelopeCriteria", StringComparison.OrdinalIgnoreCase)
            && string.Equals(cubsObject.Nature, "criteria", StringComparison.OrdinalIgnoreCase))
        {
            return CreateSiteBoundaryOutlineFromCriteria(cubsObject);
        }
        
        // Every object typed zone returns from this block, whether it is created or skipped,
        // except a car parking zone, which the parking check below takes.
        if (string.Equals(cubsObject.Type, "zone", StringComparison.OrdinalIgnoreCase) && !IsParkingLotElement(cubsObject))
        {
            // The zone type comes from the "type" dynamic facet and decides both the filter and
            // the zone builder.
            var zoneType = cubsObject.DynamicFacets?["type"]?.ToString();

            if (!IsWantedSiteZoneType(zoneType))
            {
                Logger.Info($"⏭️ Skip non-site zone: {cubsObject.Name} zoneType={zoneType ?? "NULL"}");
                return null;
            }

            return CreateZoneSolidFromPolygonExact(zoneType, cubsObject);
        }

        // Generic surfaces are tested before parking lots; the two tests need different Nature
        // values, so one object cannot match both.
        if (IsGenericSurfaceCriteria(cubsObject))
            return CreateGenericSurfaceElement(cubsObject);

        if (IsParkingLotElement(cubsObject))
            return CreateParkingLotElement(cubsObject);

        // Not a site element
        return null;
    }

    /// <summary>
    /// Is a generic surface
    /// </summary>
    /// <param name="cubsObject"></param>
    /// <returns></returns>
    private static bool IsGenericSurfaceCriteria(CubsObject cubsObject)
    {
        // Both Nature "criteria" and Type "SpatialNodeCriteria" are required before either the
        // facet test or the name test is tried.
        if (!string.Equals(cubsObject.Nature, "criteria", StringComparison.OrdinalIgnoreCase))
            return false;

        if (!string.Equals(cubsObject.Type, "SpatialNodeCriteria", StringComparison.OrdinalIgnoreCase))
            return false;

        // CUBS shape: developmentType = "genericSurface"
        var devType = cubsObject.DynamicFacets?["developmentType"]?.ToString();
        if (string.Equals(devType, "genericSurface", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Optional fallback: name-based match
        var name = cubsObject.Name ?? string.Empty;
        // An object without a name counts as empty here and does not match.
        return name.StartsWith("Generic Surface", StringComparison.OrdinalIgnoreCase);
    }


    /// <summary>
    /// Parking lot Spatial.
    /// </summary>
    /// <param name="cubsObject"></param>
    /// <returns></returns>
    private static bool IsParkingLotElement(CubsObject cubsObject)
    {
        // Only spatial parking nodes
        if (!string.Equals(cubsObject.Nature, "spatial", StringComparison.OrdinalIgnoreCase))
            return false;

        // 1) Direct type check – highest priority
        if (string.Equals(cubsObject.Type, "parkingLot", StringComparison.OrdinalIgnoreCase))
            return true;

        // 2) Works for Type=Zone + Kind=Extrusion2d
        var zoneType = cubsObject.DynamicFacets?["type"]?.ToString();
        // The geometry type is compared by its enum name. A missing primary geometry gives null,
        // which does not match.
        if (string.Equals(zoneType, "Car Parking", StringComparison.OrdinalIgnoreCase) &&
            string.Equals(cubsObject.Geometry?.Primary?.Type.ToString(), "Extrusion2d",
                StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A generic surface element, used to create
    /// elements that can represent other surfaces, such as
    /// site boundaries and parking lots.
    /// </summary>
    /// <param name="cubsObject"></param>
    /// <returns></returns>
    private Element? CreateGenericSurfaceElement(CubsObject cubsObject)
    {
        // Generic Surface: local outer loop
        if (!TryGetGenericSurfacePolygonLocal(
                cubsObject,
                out List<Vector3> localPts,
                out string src))
        {
            Logger.Warn($"❌ genericSurface polygon not found for {cubsObject.Name ?? cubsObject.Id.ToString()}");
            return null;
        }

        // The style read from the facets takes precedence; if it is missing or has fewer than
        // three color components, a pale gray at 60% opacity is used.
        var style =
            TryGetStyleFromCriteriaDslSpatialNode(cubsObject)
            ?? new StyleValue { Color = [0.90, 0.90, 0.90], Opacity = 0.60 };

        return CreateThinSiteSurface(cubsObject, localPts, "genericSurface", style, src);
    }

    /// <summary>
    /// Parking lot 
    /// </summary>
    /// <param name="cubsObject"></param>
    /// <returns></returns>
    private Element? CreateParkingLotElement(CubsObject cubsObject)
    {
        if (!TryGetParkingLotPolygonLocal(cubsObject, out var localPts, out var src))
        {
            Logger.Warn($"❌ parkingLot polygon not found for {cubsObject.Name ?? cubsObject.Id.ToString()}");
            return null;
        }

        // Falls back to a fixed opaque gray-blue when the geometry carries no usable style.
        var style =
            TryGetStyleFromGeometry(cubsObject)
            ?? new StyleValue { Color = [0.741176, 0.768627, 0.792157], Opacity = 1.0 };

        return CreateThinSiteSurface(cubsObject, localPts, "parkingLot", style, src);
    }

    /// <summary>
    /// Creates a thin extrusion for a site surface to work around limitations in finding/positioning 2D elements easily.
    /// </summary>
    /// <param name="cubsObject"></param>
    /// <param name="localPts"></param>
    /// <param name="zoneType"></param>
    /// <param name="styleValue"></param>
    /// <param name="src"></param>
    /// <returns></returns>
    private Element? CreateThinSiteSurface(
        CubsObject cubsObject,
        List<Vector3> localPts,
        string zoneType,
        StyleValue styleValue,
        string src)
    {
        // The zone-type label stands in for the name when the object has none.
        var name = cubsObject.Name ?? zoneType;

        if (localPts == null || localPts.Count < 3)
            return null;

        // Works on a copy, so the caller's list is left unchanged.
        var loop = EnsureClosed(new List<Vector3>(localPts));
        loop = RemoveConsecutiveDuplicates(loop, 1e-6f);

        // Once closed, a triangle has four points, so fewer means the duplicate removal left no
        // area.
        if (loop.Count < 4)
        {
            Logger.Warn($"❌ {zoneType} polygon collapsed for {name}");
            return null;
        }

        UpsertMaterialMap("Site-" + zoneType, null, styleValue, MaterialMap);

        // World transform of the *whole element* (placement)
        var tx = FindWorldTransformForElement(cubsObject);

        // Built from position and rotation only, and every loop point goes through this copy.
        var txCopy = new Transform(tx.Position, tx.Rotation);

        var placedPts = loop.Select(p => txCopy.TransformPoint(p)).ToList();

        // All points are moved onto the lowest placed Z so the loop is flat. For example, Z values
        // 2.0, 2.3 and 2.1 all become 2.0, and the solid rises from there.
        var baseZ = placedPts.Min(p => p.Z);

        for (var i = 0; i < placedPts.Count; i++)
        {
            placedPts[i] = new Vector3(placedPts[i].X, placedPts[i].Y, baseZ);
        }

        // Convert to XYZ in Revit feet
        var worldXyzs = placedPts.Select(p => CubsGeometryToRevit.ToRevit(p)).ToList();

        // Build closed loop at the base z
        var curveLoop = new CurveLoop();

        // Builds lines between consecutive points. The last point repeats the first, so the final
        // line closes the loop. Segments shorter than 1e-4 are skipped, because Revit rejects
        // lines that short.
        for (var i = 0; i < worldXyzs.Count - 1; i++)
        {
            var a = worldXyzs[i];
            var b = worldXyzs[i + 1];
            if (a.DistanceTo(b) < 1e-4)
                continue;
            curveLoop.Append(Line.CreateBound(a, b));
        }

        // At least three curves are needed to bound an area.
        if (curveLoop.NumberOfCurves() < 3)
        {
            Logger.Warn($"❌ {zoneType} polygon collapsed for {name}");
            return null;
        }

        // Thin vertical extrusion
        var thickness = UnitUtils.ConvertToInternalUnits(0.001, UnitTypeId.Meters); // 1mm
        // The extrusion runs along +Z, so the solid sits on baseZ and its top is 1 mm above it.
        var solid = GeometryCreationUtilities.CreateExtrusionGeometry(
            new List<CurveLoop> { curveLoop },
            XYZ.BasisZ,
            thickness);

        if (solid == null)
            return null;

        var category = Category.GetCategory(RvtDocument, BuiltInCategory.OST_GenericModel);
        var ds = DirectShape.CreateElement(RvtDocument, category.Id);
        ds.Name = name;

        ds.SetShape(new List<GeometryObject> { solid });

        ApplySolidFillOverride(ds, styleValue);
        CreateSiteElementParameters(ds, cubsObject, zoneType);

        // The point count leaves out the closing point, and baseZ is logged before unit
        // conversion.
        Logger.Info($"✅ Thin site surface: {name} {zoneType} | src={src} | pts={worldXyzs.Count - 1} | baseZ(m)={baseZ:F3}");

        return ds;
    }


    /// <summary>
    /// Generic surface - try outerLoop path from facets/criteria-shaped DSL.
    /// </summary>
    /// <param name="cubsObject"></param>
    /// <param name="points"></param>
    /// <param name="src"></param>
    /// <returns></returns>
    private bool TryGetGenericSurfacePolygonLocal(
        CubsObject cubsObject,
        out List<Vector3> points,
        out string src)
    {
        // On failure the outputs stay empty, and callers rely only on the return value.
        points = [];
        src = string.Empty;

        // 1) Top-level facet truth (CUBS DSL surfaces)
        try
        {
            // Facets are used directly when they are already a JSON token; otherwise they are
            // serialized to one. Null facets skip this source.
            var facetsToken = cubsObject.Facets as JToken
                              ?? (cubsObject.Facets != null ? JToken.FromObject(cubsObject.Facets) : null);

            // Three paths are tried in order and the first one that is an array is used. An array
            // found here that yields fewer than three points falls through to the criteria source.
            var outerA = facetsToken?.SelectToken("dsl:SpatialNode.geometry.primary.value.profile.outerLoop") as JArray
                         ?? facetsToken?
                             .SelectToken("dsl:SpatialNode.geometry.primary.value.profile.performance.outerLoop")
                         as JArray
                         ?? facetsToken?.SelectToken("dsl:SpatialNode.geometry.primary.value.outerLoop") as JArray;

            if (TryReadVectorLoop(outerA, out points))
            {
                src = "facets.dsl:SpatialNode.geometry.primary.value.profile.outerLoop";
                return true;
            }
        }
        catch
        {
            // ignore
        }

        // 2) Criteria-shaped DSL (when this node is nested as a criteria object)
        try
        {
            // Criteria are read only when they are already a JObject; any other shape skips this
            // source.
            var root = cubsObject.Criteria as JObject;
            var outerB = root?.SelectToken("geometry.value.profile.outerLoop") as JArray
                         ?? root?.SelectToken("geometry.value.profile.performance.outerLoop") as JArray
                         ?? root?.SelectToken("geometry.value.outerLoop") as JArray;

            if (TryReadVectorLoop(outerB, out points))
            {
                src = "criteria.geometry.value.profile.outerLoop";
                return true;
            }
        }
        catch
        {
            // ignore
        }

        return false;
    }

    /// <summary>
    /// Parking lot
    /// </summary>
    /// <param name="cubsObject"></param>
    /// <param name="points"></param>
    /// <param name="src"></param>
    /// <returns></returns>
    private bool TryGetParkingLotPolygonLocal(
        CubsObject cubsObject,
        out List<Vector3> points,
        out string src)
    {
        points = [];
        src = string.Empty;

        // Prefer typed model: geometry.primary.value  (Extrusion2d)
        try
        {
            // The typed path needs the Extrusion2d type tag and an Extrusion2d value, with at
            // least three outer points.
            if (cubsObject.Geometry?.Primary?.Type == GeometryType.Extrusion2d &&
                cubsObject.Geometry.Primary.Value is Extrusion2d ext2d &&
                ext2d.Profile?.OuterLoop != null &&
                ext2d.Profile.OuterLoop.Count >= 3)
            {
                // The points are copied into a new list, so later changes do not reach the model.
                points = ext2d.Profile.OuterLoop.ToList();
                src = "geometry.primary.value.profile.outerLoop(typed)";
                return true;
            }
        }
        catch
        {
        }

        // Fallback raw JSON: geometry.primary.value.profile.outerLoop
        try
        {
            // Serializes the whole object. SelectToken is case-sensitive, so this path only
            // matches if the serialized property names are the lowercase names written here.
            var root = JObject.FromObject(cubsObject);
            if (root.SelectToken("geometry.primary.value.profile.outerLoop") is JArray arr &&
                TryReadVectorLoop(arr, out points))
            {
                src = "geometry.primary.value.profile.outerLoop";
                return true;
            }
        }
        catch
        {
        }

        return false;
    }


    private static bool TryReadVectorLoop(JArray? arr, out List<Vector3> points)
    {
        points = [];
        // Arrays with fewer than three entries are rejected before any point is read.
        if (arr == null || arr.Count < 3)
            return false;

        foreach (var tok in arr)
        {
            // Entries that are not JSON objects are skipped, so the loop can end up shorter than
            // the array.
            if (!TryReadVectorPoint(tok, out var v))
                continue;
            points.Add(v);
        }

        // True only when at least three points were actually read.
        return points.Count >= 3;
    }

    private static bool TryReadVectorPoint(JToken? tok, out Vector3 point)
    {
        point = default;
        // Only JSON objects are accepted. Numbers, arrays and nulls fail here.
        if (tok == null || tok.Type != JTokenType.Object)
            return false;

        // Local JSON shape: { "x": ..., "y": ..., "z": ... }
        var x = ReadFloat(tok, "x", "X");
        var y = ReadFloat(tok, "y", "Y");
        var z = ReadFloat(tok, "z", "Z");

        point = new Vector3(x, y, z);
        return true;
    }

    /// <summary>
    /// Each name is tried in turn, lowercase before uppercase, so "x" wins over "X" when both are
    /// present.
    /// </summary>
    private static float ReadFloat(JToken tok, params string[] names)
    {
        foreach (var n in names)
        {
            var t = tok[n];
            // Null-valued tokens are passed over. A value that cannot convert to float throws, and
            // the callers' catch blocks treat that as no loop.
            if (t != null && t.Type != JTokenType.Null)
                return t.Value<float>();
        }

        // Returns 0 when none of the names hold a value.
        return 0f;
    }

    // ---------- color lookup ----------

    private static StyleValue? TryGetStyleFromGeometry(CubsObject cubsObject)
    {
        try
        {
            // A style with fewer than three color components counts as missing, so the caller
            // applies its default color.
            if (cubsObject.Geometry?.Primary?.Style is Style st &&
                st.Value?.Color != null &&
                st.Value.Color.Count >= 3)
            {
                return st.Value;
            }
        }
        catch
        {
            // ignore
        }

        return null;
    }

    private static StyleValue? TryGetStyleFromCriteriaDslSpatialNode(CubsObject cubsObject)
    {
        try
        {
            // Facets are turned into a token in the same way as in the generic-surface polygon
            // lookup.
            var root = cubsObject.Facets as JToken ?? (cubsObject.Facets != null ? JToken.FromObject(cubsObject.Facets) : null);
            var styleTok = root?.SelectToken("dsl:SpatialNode.style");
            if (styleTok != null)
            {
                // Deserializes the style token into a StyleValue. A shape that does not fit
                // throws, and the catch below turns that into null.
                var sv = styleTok.ToObject<StyleValue>();
                if (sv?.Color != null && sv.Color.Count >= 3)
                    return sv;
            }
        }
        catch
        {
            // ignore
        }

        return null;
    }

}
