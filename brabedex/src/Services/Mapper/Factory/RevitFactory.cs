using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using NLog;
using brabedex.Dtos;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.CubsModel.CubsObject.Geometry;
using brabedex.Models.CubsModel.CubsObject.Geometry.Primitives;
using brabedex.Models.Mapper;
using brabedex.Lib;
using Newtonsoft.Json.Linq;
using brabedex.Utils;
using Transform = brabedex.Models.CubsModel.CubsObject.Geometry.Primitives.Transform;
using Vector3 = System.Numerics.Vector3;
using System.Numerics;
using Autodesk.Revit.DB.Structure.StructuralSections;
using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;

namespace brabedex.Services.Mapper.Factory
{
    public partial class RevitFactory
    {
        private readonly Document RvtDocument;
        private readonly CubsModel CubsModel;
        private readonly Dictionary<Guid, Element> CubsIdRvtElementMap = new();
        private readonly Dictionary<string, Material> MaterialMap = new();
        private readonly Dictionary<(string, string), MapItem> MappingConfig;
        private readonly Dictionary<Guid, Level> LevelMap = new();
        // From StoreyId -> ViewPlan created for that storey
        private readonly Dictionary<Guid, ViewPlan> PlanMap = new();
        private readonly bool CreateSpatialRooms;
        private readonly Dictionary<string, Category> CategoryMap;
        private readonly Transform _globalBaseTransform;
        private readonly CubsToRevitFamilyGenerator CubsToRevitFamilyGenerator;
        private readonly List<string> SupportedFamilyTypes = new()
        {
            "column",
            "beam",
            "joist",
            "pile",
            "pileCap",
            "wall",
            "slab",
            "distributionElement",
        };
        // Optional scenario-level transform from ScenarioInformation.rootTransform
        private readonly Transform _scenarioBaseTransform;

        /// <summary>
        /// Returns true if a CUBS object is actually a joist-sized steel element
        /// that should go through the Revit Steel Beam family path instead of
        /// being stamped as a Structural Framing separator.
        ///
        /// Signals (any one is enough):
        ///
        ///   1. CUBS Type itself is 'joist'.
        ///
        ///   2. productType facet == 'compositeUBBeam' — CUBS's canonical subtype tag
        ///      for steel universal-beam/joist-family members.
        ///
        ///   3. The element name contains 'joist'.
        /// </summary>
        private bool IsJoistLikeSteelBeam(CubsObject cubsObject)
        {
            // A null object is never joist-like.
            if (cubsObject == null) return false;

            // A missing facet gives a null productType, which never equals "compositeUBBeam".
            var productType = cubsObject.GetFacetValue("dynamicFacets.material.value.productType")?.Value<string>();
            var type = cubsObject.Type ?? string.Empty;
            var name = cubsObject.Name ?? string.Empty;
            // The name test is a substring match, so any name containing "joist" in any case
            // qualifies.
            return string.Equals(type, "joist", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(productType, "compositeUBBeam", StringComparison.OrdinalIgnoreCase) ||
                   name.IndexOf("joist", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // Resolve accumulated world transform by walking parents using CUBS relationships
        public Transform FindWorldTransform(Guid id)
        {
            var world = FindWorldTransformStrict(id);
            // If the scenario root supplies a coordinate basis, apply it first, then the model's relative transform
            if (_scenarioBaseTransform != null)
            {
                // The scenario basis goes on the left, after the whole relationship chain, so it
                // moves the assembled model as one piece.
                world = _scenarioBaseTransform * world;
            }
            return world;
        }

        // Computes transform for an element purely from relationships (no scenario basis applied)
        private Transform FindWorldTransformStrict(Guid id)
        {
            var acc = new Transform(Vector3.Zero, Quaternion.Identity);
            var currentId = id;
            int guard = 0;
            // Caps the walk at 200 hops so a cyclic parent chain still ends. The transform
            // accumulated up to that point is returned.
            while (guard++ < 200)
            {
                // Prefer 'isDecomposedBy' for composition; then 'contains' for inclusion
                Relationship? rel = null;
                Guid? parentId;
                // isDecomposedBy is tried before contains on every hop, so an object with both
                // kinds of parent follows the composition parent.
                if (CubsModel.TryFindParentId(currentId, "isDecomposedBy", out parentId, out rel) && parentId != null)
                {
                    acc = AccumulateRelPlacement(rel, acc);
                    currentId = parentId.Value;
                    continue;
                }
                if (CubsModel.TryFindParentId(currentId, "contains", out parentId, out rel) && parentId != null)
                {
                    acc = AccumulateRelPlacement(rel, acc);
                    currentId = parentId.Value;
                    continue;
                }
                // No more parents to follow
                break;
            }
            return acc;
        }

        private static Transform AccumulateRelPlacement(Relationship? rel, Transform acc)
        {
            if (rel?.DynamicFacets != null && rel.DynamicFacets.ContainsKey("placement") &&
                rel.DynamicFacets["placement"]?["value"] != null)
            {
                var placement = rel.DynamicFacets["placement"]["value"]
                    .ToObject<Plane3d?>();
                if (placement != null)
                {
                    var relT = Transform.FromPlane3D(placement);
                    // Child then parent: world = parent * child
                    return relT * acc;
                }
            }
            // A relationship without a readable placement adds nothing to the transform, but the
            // walk still moves on to its parent.
            return acc;
        }

        public RevitFactory(Document doc, CubsModel cubsModel,
            Dictionary<(string, string), MapItem> mappingConfig,
            bool createSpatialRooms,
            Transform? scenarioBaseTransform = null)
        {
            RvtDocument = doc;
            cubsModel.SortModelByParent();
            CubsModel = cubsModel;
            MappingConfig = mappingConfig;
            // Precompute category names within this document
            CategoryMap = doc.GetAllCategories().ToDictionary(c => c.Name, c => c);
            CubsToRevitFamilyGenerator = new CubsToRevitFamilyGenerator(doc, LevelMap);
            CreateSpatialRooms = createSpatialRooms;
            _scenarioBaseTransform = scenarioBaseTransform;
        }

        private readonly List<HostInfo> _hosts = new();

        public Element CreateElementV2(CubsObject cubsObject)
        {
            // An id already in the map is never created twice. A later call for the same object
            // returns null, not the existing element.
            if (CubsIdRvtElementMap.ContainsKey(cubsObject.Id) || cubsObject.Geometry?.Primary?.Value == null)
                return null;

            var ownCat = MapCategory(cubsObject.Type, cubsObject.Nature);
            
            if (string.Equals(cubsObject.Nature, "spatial", StringComparison.OrdinalIgnoreCase))
            {
                // Basement and podium return here without being added to CubsIdRvtElementMap.
                if (string.Equals(cubsObject.Type, "basement", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cubsObject.Type, "podium", StringComparison.OrdinalIgnoreCase))
                {
                    // Por sí solos no generamos nada: se añaden al host en findParentAndCreate / generateNonViewableRevitModel
                    return null;
                }

                if (string.Equals(cubsObject.Type, "storey", StringComparison.OrdinalIgnoreCase))
                {
                    // A failed or empty storey volume is logged and falls through to material
                    // setup and the generic paths below, so the storey can still become a room or
                    // a DirectShape.
                    try
                    {
                        var spatial = CreateRevitSpatialGeometry(cubsObject);
                        if (spatial != null)
                        {
                            var el = CreateSpatialVolumeDirectShape(cubsObject, spatial, cubsObject.Name ?? cubsObject.Type);
                            if (el != null)
                            {
                                CubsIdRvtElementMap[cubsObject.Id] = el;
                                MapParameters(el, cubsObject, el.Category);
                                return el;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex, $"Storey volume creation failed for {cubsObject.Type} {cubsObject.Id}");
                    }
                }
            }

            try
            {
                // Material setup runs only when the primary style has a value. A failure here is
                // logged and never stops element creation.
                if (cubsObject.Geometry.Primary.Style is Style style && style.Value != null)
                {
                    var maybeUnitName = cubsObject.DynamicFacets.ContainsKey("unitName")
                        ? cubsObject.DynamicFacets["unitName"]?.ToString()
                        : null;

                    UpsertMaterialMap(cubsObject.Type, maybeUnitName, style.Value, MaterialMap);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, $"Material setup failed for {cubsObject.Type} {cubsObject.Id}. Continuing.");
            }

            // --- INTENTAR SPATIAL (ROOMS / MASSING) ---
            if (IsRevitSpatial(ownCat))
            {
                // When room creation is off or returns nothing, the object is tried as a spatial
                // volume DirectShape before the generic fallback.
                if (CreateSpatialRooms)
                {
                    try
                    {
                        var spatial = CreateRevitSpatialElement(cubsObject, ownCat);
                        if (spatial != null)
                        {
                            MapParameters(spatial, cubsObject, ownCat);
                            CubsIdRvtElementMap[cubsObject.Id] = spatial;
                            return spatial;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(ex, $"Spatial room creation failed for {cubsObject.Type} {cubsObject.Id}");
                    }
                }

                try
                {
                    var spatial3d = CreateRevitSpatialGeometry(cubsObject);
                    if (spatial3d != null)
                    {
                        var ds = CreateSpatialVolumeDirectShape(cubsObject, spatial3d);
                        if (ds != null)
                        {
                            CubsIdRvtElementMap[cubsObject.Id] = ds;
                            MapParameters(ds, cubsObject, ds.Category);
                            return ds;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, $"Spatial volume DS failed for {cubsObject.Type} {cubsObject.Id}");
                }
            }

            try
            {
                var ds = CreateElementByDirectShape(cubsObject, ownCat);
                if (ds != null)
                {
                    CubsIdRvtElementMap[cubsObject.Id] = ds;
                    MapParameters(ds, cubsObject, ownCat);
                    return ds;
                }
            }
            catch (Exception ex)
            {
                Logger.WithProperty("cubsObject", cubsObject.ToString()).Error(ex, "DirectShape creation failed");
            }

            // If we reach here, everything failed
            return null;
        }

        public List<Element> CreateElementsV3(CubsObject cubsObject)
        {
            try
            {
                // Dependency map check
                if (CubsIdRvtElementMap.ContainsKey(cubsObject.Id) || cubsObject.Geometry?.Primary?.Value == null)
                    return null;

                var ownCat = MapCategory(cubsObject.Type, cubsObject.Nature);

                // 1. Spatial & Volume Specials (Basement, Podium, Storey)
                if (string.Equals(cubsObject.Nature, "spatial", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.Equals(cubsObject.Type, "basement", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(cubsObject.Type, "podium", StringComparison.OrdinalIgnoreCase))
                    {
                        // Por sí solos no generamos nada: se añaden al host en findParentAndCreate / generateNonViewableRevitModel
                        return null;
                    }

                    if (string.Equals(cubsObject.Type, "storey", StringComparison.OrdinalIgnoreCase))
                    {
                        var spatial = CreateRevitSpatialGeometry(cubsObject);
                        if (spatial != null)
                        {
                            var el = CreateSpatialVolumeDirectShape(cubsObject, spatial, cubsObject.Name ?? cubsObject.Type);
                            if (el != null)
                            {
                                CubsIdRvtElementMap[cubsObject.Id] = el;
                                MapParameters(el, cubsObject, el.Category);
                                return new List<Element> { el };
                            }
                        }
                    }
                }

                // 2. Styling & Materials
                // We do this globally for all valid objects
                try
                {
                    if (cubsObject.Geometry.Primary.Style is Style style && style.Value != null)
                    {
                        var maybeUnitName = cubsObject.DynamicFacets.ContainsKey("unitName")
                            ? cubsObject.DynamicFacets["unitName"]?.ToString()
                            : null;
                        UpsertMaterialMap(cubsObject.Type, maybeUnitName, style.Value, MaterialMap);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, $"Material setup failed for {cubsObject.Type} {cubsObject.Id}. Continuing.");
                }

                // 3. Spatial (Area Room)
                if (IsRevitSpatial(ownCat) && CreateSpatialRooms)
                {
                    var spatial = CreateRevitSpatialElement(cubsObject, ownCat);
                    if (spatial != null)
                    {
                        CubsIdRvtElementMap[cubsObject.Id] = spatial;
                        MapParameters(spatial, cubsObject, ownCat);
                        return new List<Element> { spatial };
                    }
                }

                // 4. Joist-like steel elements whose type is not a supported family type are
                //    routed through CreateElementsByFamily. If no family element is created,
                //    the pipeline falls through to DirectShape below and the element is kept.
                if (!SupportedFamilyTypes.Contains(cubsObject.Type) && IsJoistLikeSteelBeam(cubsObject))
                {
                    Logger.WithProperty("cubsObjectId", cubsObject.Id)
                        .WithProperty("type", cubsObject.Type)
                        .WithProperty("name", cubsObject.Name)
                        .WithProperty("productType", cubsObject.GetFacetValue("dynamicFacets.material.value.productType")?.Value<string>())
                        .Info("[SteelSection] Joist-like generic element routed to native steel beam family pipeline.");

                    var joistFamilyElements = CreateElementsByFamily(cubsObject);
                    // A non-null list, even an empty one, is returned as is and skips the
                    // DirectShape fallback.
                    if (joistFamilyElements != null)
                    {
                        // CubsIdRvtElementMap holds one element per id, so after this loop it
                        // keeps only the last element of the list. Parameters are still mapped
                        // onto every element.
                        foreach (var elem in joistFamilyElements)
                            CubsIdRvtElementMap[cubsObject.Id] = elem;
                        foreach (var elem in joistFamilyElements)
                            MapParameters(elem, cubsObject, ownCat);
                        return joistFamilyElements;
                    }
                }

                // 5. Custom Families (Columns, Beams, Walls, Floors)
                if (SupportedFamilyTypes.Contains(cubsObject.Type))
                {
                    var familyElements = CreateElementsByFamily(cubsObject);

                    if (familyElements != null)
                    {
                        foreach (var elem in familyElements)
                            CubsIdRvtElementMap[cubsObject.Id] = elem;
                        foreach (var elem in familyElements)
                            MapParameters(elem, cubsObject, ownCat); // Shared param logic
                        return familyElements;
                    }
                }
                

                // 6. Fallback: Direct Shape
                var element = CreateElementByDirectShape(cubsObject, ownCat);
                if (element != null)
                {
                    CubsIdRvtElementMap[cubsObject.Id] = element;
                    MapParameters(element, cubsObject, ownCat);
                    return new List<Element> { element };
                }
                
            }
            catch (Exception ex)
            {
                // Any exception is logged with the object and ends in null. This includes
                // exceptions from the storey and room steps, which have no try of their own here.
                Logger.WithProperty("cubsObject", cubsObject.ToString()).Error(ex, "CreateElementsV3 failed");
                return null;
            }

            // If we reach here, everything failed
            return null;
        }

        

        /// DirectShape for level/floor plan; 3DView optional
        private Element CreatePlanOverlayDirectShape(
            ViewPlan planView,
            CurveArray boundaryCurves,
            StyleValue style)
        {
            try
            {
                // Build loop
                var loop = new CurveLoop();
                foreach (Curve c in boundaryCurves) loop.Append(c);
                // CurveLoop.Append throws on curves that do not join end to end. That case and a
                // loop of fewer than three curves both end in null.
                if (loop.NumberOfCurves() < 3) return null;

                // ~1mm thickness in internal units
                var thickness = UnitUtils.ConvertToInternalUnits(1.0 / 1000.0, UnitTypeId.Meters);

                var solid = GeometryCreationUtilities.CreateExtrusionGeometry(
                    new List<CurveLoop> { loop }, XYZ.BasisZ, thickness);
                if (solid == null) return null;

                var genericModelCat = Category.GetCategory(RvtDocument, BuiltInCategory.OST_GenericModel);
                var ds = DirectShape.CreateElement(RvtDocument, genericModelCat.Id);
                ds.Name = "LANROLIA Plan Overlay";
                ds.SetShape(new List<GeometryObject> { solid });

                // Color the plan (fill patterns aren’t needed for the plan)
                ApplyFillOverrideInView(planView, ds.Id, style, thickOutline: false);
                return ds;
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "CreatePlanOverlayDirectShape failed");
                return null;
            }
        }

        private Transform FindWorldTransformForElement(CubsObject? obj)
        {
            if (obj == null) return Transform.Identity;

            // Relationship-driven positioning (apartment/storey)
            var relativeTransform = CubsModel.FindRelativeTransformForSite(obj.Id);
            if (_scenarioBaseTransform != null)
            {
                relativeTransform = _scenarioBaseTransform * relativeTransform;
            }

            // Per-entity placement for building-level elements whose
            // geometry is NOT yet rebased to world coords. AIM exports BUILDING_STRUCTURE
            // entities via IfcBuilding.ObjectPlacement, so each entity carries its own
            // world position in the `placement` dynamic facet. Without this, entities
            // of the same type (e.g. two BALCONY boxes) both collapse to the same Revit
            // element and one of them disappears.
            //
            // Composition: relativeTransform (scenario-root basis) * objectPlacement (world
            // position). For an identity-basis AIM scenario both are near-identity, so the
            // product is just the entity's own placement. For a non-identity FK scenario,
            // objectPlacement is in the model's local frame and relativeTransform lifts it
            // into the scenario's world frame.
            //
            // Building/apartmentConfiguration/proxy types that already carry a
            // relationships-driven relativeTransform keep their behavior — we compose rather
            // than override. Spatial zoning is excluded (its placement has different semantics;
            // CreateRevitSpatialElement handles it via UV coordinates).
            Transform objectPlacement;
            bool isModelScopeElement =
                string.Equals(obj.Type, "building", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(obj.Type, "apartmentConfiguration", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(obj.Type, "proxy", StringComparison.OrdinalIgnoreCase);
            // Building, apartment configuration and proxy objects compose their own placement
            // after the relationship transform: world = relative * placement.
            if (isModelScopeElement && TryGetObjectPlacementTransform(obj, out objectPlacement))
            {
                relativeTransform = relativeTransform * objectPlacement;
            }

            // Also consult `placement.value` for AIM even when relativeTransform
            // is identity, so entities without a specific relationship use their real
            // world position instead of all collapsing to (0,0,0).
            bool isAimScope =
                CubsModel.ModelId == Guid.Empty &&
                CubsModel.SiteModelId == Guid.Empty;

            bool isIdentityLike = IsIdentityLike(relativeTransform);

            // This replaces rather than composes. When it applies, the object placement becomes
            // the whole transform, and the scenario basis and model-scope composition above are
            // dropped. In AIM scope it applies even when the relationship transform is not
            // identity.
            if ((isAimScope || isIdentityLike) &&
                TryGetObjectPlacementTransform(obj, out objectPlacement))
            {
                relativeTransform = objectPlacement;
            }

            return relativeTransform;
        }

        private static bool TryGetObjectPlacementTransform(CubsObject? obj, out Transform tx)
        {
            tx = Transform.Identity;
            if (obj == null) return false;

            try
            {
                // Preferred: top-level dynamic facet `placement` (middleware-aggregated form)
                var token = obj.DynamicFacets?["placement"]?["value"];

                // Fallback: raw facet shape `facets.arc:Placement:Placement.plane`. Some AIM
                // sources (Duplex_A_20110505) never aggregate the raw Placement facet into
                // DynamicFacets, but entities still carry a valid direct transform here.
                if (token == null || token.Type == JTokenType.Null)
                {
                    var facetsObj = obj.Facets as JObject
                        ?? (obj.Facets != null ? JObject.FromObject(obj.Facets) : null);

                    token = facetsObj?["arc:Placement"]?["plane"] ?? facetsObj?["placement"]?["value"];
                }

                // A missing or JSON-null token in both places means there is no placement.
                if (token == null || token.Type == JTokenType.Null) return false;

                var plane = token.ToObject<Plane3d?>();
                if (plane == null) return false;

                tx = Transform.FromPlane3D(plane);
                // An identity placement is reported as absent, so callers keep the transform they
                // already have instead of resetting it to the origin.
                return !IsIdentityLike(tx);
            }
            catch
            {
                // Any parse or lookup failure counts as no placement, and tx stays at identity.
                return false;
            }
        }

        private static bool IsIdentityLike(Transform tx)
        {
            if (tx == null) return true;
            // Position uses a 1e-6 tolerance, but rotation is compared exactly, so a rotation with
            // rounding noise counts as non-identity. A null transform counts as identity.
            return Math.Abs(tx.Position.X) < 1e-6f &&
                   Math.Abs(tx.Position.Y) < 1e-6f &&
                   Math.Abs(tx.Position.Z) < 1e-6f &&
                   tx.Rotation == Quaternion.Identity;
        }

        private void CacheSpatialHostFootprint(CubsObject host, SpatialGeoData spatial)
        {
            bool isPodium = string.Equals(host.Type, "podium", StringComparison.OrdinalIgnoreCase);
            bool isBasement = string.Equals(host.Type, "basement", StringComparison.OrdinalIgnoreCase);
            if (!isPodium && !isBasement) return;

            // Outline viene de UVCoordinates proyectadas a Z=0 en CreateRevitSpatialGeometry
            var footprint = new List<XYZ>();
            foreach (Curve c in spatial.Outline)
            {
                var p = c.GetEndPoint(0);
                // Consecutive points closer than 1e-6 are merged and Z is flattened to 0, so the
                // footprint is a plain XY ring.
                if (footprint.Count == 0 || p.DistanceTo(footprint[footprint.Count - 1]) > 1e-6)
                    footprint.Add(new XYZ(p.X, p.Y, 0));
            }
            // Fewer than three distinct corners cannot bound an area. This check also guarantees
            // spatial.Outline is not empty before Outline[0] is read below.
            if (footprint.Count < 3) return;
            // Closes the ring so PointInPolygonXY sees the first point repeated at the end.
            if (footprint[0].DistanceTo(footprint[footprint.Count - 1]) > 1e-6)
                footprint.Add(footprint[0]); // cerrar

            // Para poder encaramar, necesitamos un "baseZ" del host. 
            // Como TransformUVCoordinatesToFootPrint fija Z=0 para el foot print, aquí nos aseguramos de que spatial.Outline
            // ya está colgado del origen real. M*T anterior colgaba en (0,0,0), así que Z=0 nos sirve.
            // Topz = baseZ + Height (si tenemos Height). Si no, estimamos por bbox de puntos del Outline en Z.
            double baseZ = spatial.Outline[0].GetEndPoint(0).Z; // debería ser 0 tras el snap
            // Only a podium raises the top. A basement keeps TopZ at its base and serves only for
            // its footprint. With baseZ 0 and Height 12, a podium gets TopZ 12 and a basement gets
            // TopZ 0.
            double topZ = isPodium ? baseZ + spatial.Height : baseZ; // basement no sube la subcota, solo guarda footprint

            _hosts.Add(new HostInfo
            {
                Footprint = footprint,
                TopZ = topZ,
                HostType = isPodium ? "podium" : "basement"
            });
        }

        private static bool PointInPolygonXY(XYZ p, List<XYZ> polyClosed)
        {
            bool inside = false;
            int n = polyClosed.Count;
            // A closed ring needs at least three distinct vertices plus the closing copy, so fewer
            // than four points never contain anything.
            if (n < 4) return false;
            // Ray casting over a closed ring. j starts at n - 2, so the repeated closing point is
            // skipped and each edge is visited once. A point that crosses an odd number of edges
            // is inside. For the square (0,0),(10,0),(10,10),(0,10),(0,0), the point (5,5) crosses
            // one edge. A point exactly on an edge may land on either side.
            for (int i = 0, j = n - 2; i < n - 1; j = i++)
            {
                var pi = polyClosed[i]; var pj = polyClosed[j];
                // The Y test short-circuits on horizontal edges, so the division never runs when
                // pj.Y equals pi.Y. The 1e-12 only shifts the result for edges that are nearly
                // horizontal.
                bool intersect = ((pi.Y > p.Y) != (pj.Y > p.Y)) &&
                                 (p.X < (pj.X - pi.X) * (p.Y - pi.Y) / (pj.Y - pi.Y + 1e-12) + pi.X);
                if (intersect) inside = !inside;
            }
            return inside;
        }

        private double? TryGetHostTopZ_ByFootprint(XYZ zoneCentroidXY)
        {
            double? best = null;
            foreach (var h in _hosts)
            {
                if (!PointInPolygonXY(zoneCentroidXY, h.Footprint))
                    continue;
                // When several hosts contain the point, the highest TopZ wins. Null means no
                // cached host contains it.
                if (!best.HasValue || h.TopZ > best.Value)
                    best = h.TopZ;
            }
            return best;
        }
        
        /// <summary>
        /// Matches the built-in rooms category, whatever name the document reports for it. A null
        /// category throws.
        /// </summary>
        public bool IsRevitSpatial(Category category) => category.BuiltInCategory == BuiltInCategory.OST_Rooms;

        /// <summary>
        /// Walk the CUBS relationship chain for a zone
        /// (typically an apartmentConfiguration) looking for a podium/basement host.
        /// 
        /// Strategy:
        /// 1) contains:          X -> Z   (the dataset frequently uses this for apartment/zone -> storey)
        /// 2) isDecomposedBy:    Zone -> X (the classic CUBS direction)
        /// 3) isInformedBy:      Zone -> X
        /// 4) isDesignedBy:      Zone -> X
        /// Returns the host's Revit bbox max Z (TopZ) or null if no host was found.
        /// </summary>
        private double? TryGetHostTopZForZone_ByRelationships(CubsObject zone)
        {
            var currentId = zone.Id;

            // Walk up at most ~30 hops to avoid cycles in messy exports
            for (int hop = 0; hop < 30; hop++)
            {
                // Any of the four relationship types is accepted, and the first match in list
                // order is followed. There is no priority among the types. The parent is the
                // relationship source and the current object is its target.
                Relationship? parentRel = CubsModel.Relationships
                    .FirstOrDefault(r => r.TargetId == currentId &&
                                         (r.Type == "contains" ||
                                          r.Type == "isDecomposedBy" ||
                                          r.Type == "isInformedBy" ||
                                          r.Type == "isDesignedBy"));

                if (parentRel == null)
                    break;

                var hostCandidate = CubsModel.Elements
                    .FirstOrDefault(e => e.Id == parentRel.SourceId);

                if (hostCandidate == null)
                    break;

                bool isHost =
                    string.Equals(hostCandidate.Nature, "spatial", StringComparison.OrdinalIgnoreCase) &&
                    (string.Equals(hostCandidate.Type, "podium", StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(hostCandidate.Type, "basement", StringComparison.OrdinalIgnoreCase));

                // Only hosts already created in this run count, so podium and basement elements
                // must be in CubsIdRvtElementMap before zones are placed. A host in the chain that
                // is not mapped yet is climbed past.
                if (isHost && CubsIdRvtElementMap.TryGetValue(hostCandidate.Id, out var hostEl) && hostEl != null)
                {
                    // A null view gives the model bounding box, so the result is the host's
                    // highest point in internal units.
                    var bb = hostEl.get_BoundingBox(null);
                    if (bb != null) return bb.Max.Z;
                }

                // Move up the chain: treat THIS candidate as the new "child" to keep climbing
                currentId = parentRel.SourceId;
            }

            return null;
        }

        /// <summary>
        /// Pure XY containment over every spatial==true
        /// element we've already mapped (podium/basement). Kept as a final bullet-proof
        /// fallback because real-world CUBS exports often skip the relationship chain
        /// entirely and organise apartments by footprint geometry alone.
        /// </summary>
        private double? TryGetHostTopZForZone_ByXY(XYZ zoneCentroid)
        {
            // tiny tolerance so edge-sharing footprints count as "inside"
            double tol = UnitUtils.ConvertToInternalUnits(0.05, UnitTypeId.Meters);
            double? best = null;

            foreach (var candidate in CubsModel.Elements)
            {
                if (!(string.Equals(candidate.Nature, "spatial", StringComparison.OrdinalIgnoreCase)))
                    continue;

                bool isHost =
                    string.Equals(candidate.Type, "podium", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(candidate.Type, "basement", StringComparison.OrdinalIgnoreCase);

                if (!isHost)
                    continue;

                if (!CubsIdRvtElementMap.TryGetValue(candidate.Id, out var hostElement) || hostElement == null)
                    continue;

                var bb = hostElement.get_BoundingBox(null);
                if (bb == null) continue;

                // Containment is tested against the host's axis-aligned bounding box, not its
                // outline. An L-shaped host therefore also claims the empty corner of its box.
                bool inside =
                    zoneCentroid.X >= bb.Min.X - tol && zoneCentroid.X <= bb.Max.X + tol &&
                    zoneCentroid.Y >= bb.Min.Y - tol && zoneCentroid.Y <= bb.Max.Y + tol;

                if (!inside)
                    continue;

                double hostTopZ = bb.Max.Z;
                // choose the highest bbox top among all hosts under this XY
                if (!best.HasValue || hostTopZ > best.Value)
                    best = hostTopZ;
            }

            return best;
        }

        /// <summary>
        /// XY bbox merge variant that's more forgiving
        /// than strict technical polygon containment. Real-world zone/host polygons
        /// often have sub-centimetre drift in their corners so the strict version
        /// found nothing. This one merges every candidate host bbox that matches in
        /// XY, then returns the single highest Z of all matches.
        /// </summary>
        private double? TryGetHostTopZ_ForZoneBBox(IList<XYZ> zonePts)
        {
            // Fewer than three points cannot describe a zone area.
            if (zonePts == null || zonePts.Count < 3) return null;

            // compute xy bounds of zone, ignoring Z
            int count = zonePts.Count;
            if (zonePts[0].IsAlmostEqualTo(zonePts[zonePts.Count - 1])) count--;

            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < count; i++)
            {
                var p = zonePts[i];
                if (p.X < minX) minX = p.X;
                if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.Y > maxY) maxY = p.Y;
            }

            // Small fudge factor so footprints that barely overlap still count. This NEVER
            // triggers if no host overlaps in a real xy bbox sense, it just helps with tiny
            // floating point noise.
            double xyFudge = UnitUtils.ConvertToInternalUnits(0.05, UnitTypeId.Meters);

            double? topMatch = null;

            foreach (var candidate in CubsModel.Elements)
            {

                if (!string.Equals(candidate.Nature, "spatial", StringComparison.OrdinalIgnoreCase))
                    continue;

                bool isHost =
                    string.Equals(candidate.Type, "podium", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(candidate.Type, "basement", StringComparison.OrdinalIgnoreCase);

                if (!isHost)
                    continue;

                if (!CubsIdRvtElementMap.TryGetValue(candidate.Id, out var revitHostEl) || revitHostEl == null)
                    continue;

                var hostBbox = revitHostEl.get_BoundingBox(null);
                if (hostBbox == null)
                    continue;

                // Two boxes overlap unless one lies wholly to one side of the other. Widening the
                // host box by xyFudge makes boxes that touch, or miss by up to 5 cm, count as
                // overlapping.
                bool overlapsXY =
                    !(maxX < hostBbox.Min.X - xyFudge ||
                      minX > hostBbox.Max.X + xyFudge ||
                      maxY < hostBbox.Min.Y - xyFudge ||
                      minY > hostBbox.Max.Y + xyFudge);

                if (!overlapsXY)
                    continue;

                double candidateTopZ = hostBbox.Max.Z;
                if (!topMatch.HasValue || candidateTopZ > topMatch.Value)
                    topMatch = candidateTopZ;
            }

            return topMatch; // null if no host bbox overlapped at all
        }
    }
}
