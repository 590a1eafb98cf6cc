/*
 * Converts a CUBS model (objects carrying type and nature strings, facets, criteria and
 * isDecomposedBy relationships) into Revit elements, doing all changes of one run inside a single
 * transaction. Public entry points either take a scenario base transform or derive one from a site
 * model, then walk the model's elements in order, filtering out prototypes, bare occurrences,
 * skipped types, basement and podium spaces, residential storeys, unmapped type and nature pairs,
 * and children of prototype parents. Survivors go to a RevitFactory, which also creates storey
 * level plans and deletes the pre-existing levels once the loop ends. Site elements are then
 * created in a fixed rank order, room separation lines are hidden in 3D views, and the transaction
 * commits. Views on the old levels are closed before the main transaction starts, and every
 * transaction gets the same failure handling, which deletes warnings and rolls back on any other
 * failure.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using NLog;
using brabedex.Dtos;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.CubsModel.CubsObject.Geometry;
using brabedex.Models.CubsModel.CubsObject.Geometry.Primitives;
using brabedex.Models.Mapper;
using brabedex.Services.Mapper.Factory;
using brabedex.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Transform = brabedex.Models.CubsModel.CubsObject.Geometry.Primitives.Transform;

namespace brabedex.Services.Mapper
{
    /// <summary>
    /// Holds the Revit UI document and document for one mapping session; every public mapping
    /// method opens its own transaction, so one instance can run several mappings one after
    /// another.
    /// </summary>
    public class MapperService
    {
        // ── Developer toggles ────────────────────────────────────
        private const bool ENABLE_SITE_ZONES    = true;
        /// <summary>
        /// These flags are read only by the site-processing log line, which reports their values.
        /// </summary>
        private const bool ENABLE_SITE_PATHWAYS = true;
        private const bool ENABLE_SITE_BOUNDARY = true;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static Transform _cachedSiteBaseTransform;

        /// <summary>
        /// Every transaction in this class calls this right after Start and before any model
        /// changes, so the options cover every failure raised inside that transaction.
        /// </summary>
        private static void ConfigureFailureHandling(Transaction t)
        {
            // The options object is changed locally and only takes effect once it is written back
            // to the transaction at the end of this method.
            var fo = t.GetFailureHandlingOptions();

            // Custom preprocessor that resolves/suppresses known failures
            fo.SetFailuresPreprocessor(new SuppressWarningsPreprocessor());

            // Always clear the rollback list so we don’t carry stale failures into the next transaction
            fo.SetClearAfterRollback(true);

            // Make sure we’re NOT going into the “delayed mini-warnings” dialog path
            fo.SetDelayedMiniWarnings(false);

            t.SetFailureHandlingOptions(fo);
        }

        // Custom preprocessor that downgrades warnings and rolls back on errors
        private sealed class SuppressWarningsPreprocessor : IFailuresPreprocessor
        {
            /// <summary>
            /// Called by Revit when the transaction's failures are processed, normally at Commit.
            /// Warnings are deleted one by one, and any message whose severity is not Warning sets
            /// the error flag. One error-level failure therefore returns ProceedWithRollBack, which
            /// discards everything created in the transaction, including all elements mapped before
            /// the failing one.
            /// </summary>
            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
            {
                var failures = failuresAccessor.GetFailureMessages();
                bool hasErrors = false;

                foreach (var failure in failures)
                {
                    var severity = failure.GetSeverity();

                    // Severities other than Warning, such as Error or DocumentCorruption, are all
                    // treated the same and lead to a rollback.
                    if (severity == FailureSeverity.Warning)
                    {
                        // Completely suppress all warnings - no popups
                        failuresAccessor.DeleteWarning(failure);
                    }
                    else
                    {
                        // track if we saw a real error
                        hasErrors = true;
                    }
                }

                // Return appropriate result based on what we found
                return hasErrors
                    ? FailureProcessingResult.ProceedWithRollBack
                    : FailureProcessingResult.Continue;
            }
        }

        #region Private Variables
        /// <summary>
        /// Needed for UI-only work: listing open views, closing them and changing the active view.
        /// </summary>
        readonly UIDocument RvtUIDocument;
        /// <summary>
        /// Taken from the UI document once in the constructor and used for all element queries and
        /// transactions.
        /// </summary>
        readonly Document RvtDocument;

        #endregion

        #region Constructor
        /// <summary>
        /// The UI document must be non-null, because its Document is read immediately.
        /// </summary>
        public MapperService(UIDocument uidoc)
        {
            RvtUIDocument = uidoc;
            RvtDocument = uidoc.Document;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// True only when the nature is "spatial" and the type is "basement" or "podium", ignoring
        /// case. A null object yields false, because the null-conditional reads give null and
        /// string.Equals(null, "spatial") is false.
        /// </summary>
        private static bool IsSuppressedBasementOrPodium(CubsObject cubsObject)
        {
            return string.Equals(cubsObject?.Nature, "spatial", StringComparison.OrdinalIgnoreCase)
                && (string.Equals(cubsObject?.Type, "basement", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(cubsObject?.Type, "podium", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Any one of three tests is enough: type "joist", material productType "compositeUBBeam",
        /// or "joist" anywhere in the name. For example, type "beam" with name "Steel Joist J1"
        /// matches on the name alone. A missing productType facet or a null type or name becomes an
        /// empty string, which fails its test.
        /// </summary>
        private static bool IsNativeSteelJoistCandidate(CubsObject cubsObject)
        {
            if (cubsObject == null)
            {
                return false;
            }

            string productType = cubsObject.GetFacetValue("dynamicFacets.material.value.productType")?.Value<string>() ?? string.Empty;
            string type = cubsObject.Type ?? string.Empty;
            string name = cubsObject.Name ?? string.Empty;

            return string.Equals(type, "joist", StringComparison.OrdinalIgnoreCase)
                || string.Equals(productType, "compositeUBBeam", StringComparison.OrdinalIgnoreCase)
                || name.IndexOf("joist", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// All accepts everything, including null objects, before the null check runs. The nature
        /// is trimmed and compared ignoring case, so " Structural " passes the Structural filter.
        /// Services accepts both "services" and "service". Any other enum value falls to the
        /// default arm and includes the object.
        /// </summary>
        private static bool ShouldIncludeForDiscipline(CubsObject cubsObject, GenerationDiscipline discipline)
        {
            if (discipline == GenerationDiscipline.All)
                return true;

            if (cubsObject == null)
                return false;

            string nature = (cubsObject.Nature ?? string.Empty).Trim();

            return discipline switch
            {
                GenerationDiscipline.Spatial => string.Equals(nature, "spatial", StringComparison.OrdinalIgnoreCase),

                GenerationDiscipline.Structural =>
                    string.Equals(nature, "structural", StringComparison.OrdinalIgnoreCase),

                GenerationDiscipline.Services =>
                    string.Equals(nature, "services", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(nature, "service", StringComparison.OrdinalIgnoreCase),

                _ => true,
            };
        }

        /// <summary>
        /// A storey counts as residential when its primary geometry type name contains
        /// "extrudedbranchspine2d", or when an ancestor reached through isDecomposedBy is an
        /// apartmentConfiguration or has a type, name or one of five facets containing
        /// "residential", "apartment" or "resi". For example, storey → building with
        /// primaryFunction "Residential" returns true at the first parent. Non-storeys and null
        /// objects return false.
        /// </summary>
        private static bool IsResidentialStorey(CubsModel cubsModel, CubsObject cubsObject)
        {
            if (cubsObject == null || !string.Equals(cubsObject.Type, "storey", StringComparison.OrdinalIgnoreCase))
                return false;

            // Null when the object has no geometry or no primary geometry, and the
            // IsNullOrWhiteSpace check then skips the test.
            string storeyGeometryType = cubsObject.Geometry?.Primary?.Type.ToString();
            if (!string.IsNullOrWhiteSpace(storeyGeometryType)
                && storeyGeometryType.IndexOf("extrudedbranchspine2d", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            Guid currentId = cubsObject.Id;
            // The climb is capped at 200 steps, so a cyclic parent chain ends with false instead
            // of looping forever.
            for (int depth = 0; depth < 200; depth++)
            {
                // The climb stops when there is no isDecomposedBy parent, or when the relationship
                // gives no parent id.
                if (!cubsModel.TryFindParentId(currentId, "isDecomposedBy", out Guid? parentId, out _) || !parentId.HasValue)
                    break;

                CubsObject parent = cubsModel.GetCubsObjectById(parentId.Value);
                if (parent == null)
                    break;

                if (string.Equals(parent.Type, "apartmentConfiguration", StringComparison.OrdinalIgnoreCase))
                    return true;

                // Missing facets or a null DynamicFacets give null entries here, and the
                // IsNullOrWhiteSpace guard below skips them.
                string[] parentSemanticValues =
                [
                    parent.Type,
                    parent.Name,
                    parent.DynamicFacets?["primaryFunction"]?.ToString(),
                    parent.DynamicFacets?["developmentType"]?.ToString(),
                    parent.DynamicFacets?["buildingFunction"]?.ToString(),
                    parent.DynamicFacets?["subFunction"]?.ToString(),
                    parent.DynamicFacets?["type"]?.ToString()
                ];

                if (parentSemanticValues.Any(t =>
                        !string.IsNullOrWhiteSpace(t)
                        && (t.IndexOf("residential", StringComparison.OrdinalIgnoreCase) >= 0
                            || t.IndexOf("apartment", StringComparison.OrdinalIgnoreCase) >= 0
                            || t.IndexOf("resi", StringComparison.OrdinalIgnoreCase) >= 0)))
                {
                    return true;
                }

                // Continues from the parent, so the next pass looks at the grandparent.
                currentId = parent.Id;
            }

            return false;
        }

        /// <summary>
        /// Only storeys can be refused: any other type returns true, and a storey returns true only
        /// when it is not residential.
        /// </summary>
        private static bool ShouldCreateStoreyElement(CubsModel cubsModel, CubsObject cubsObject)
        {
            if (!string.Equals(cubsObject?.Type, "storey", StringComparison.OrdinalIgnoreCase))
                return true;

            return !IsResidentialStorey(cubsModel, cubsObject);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Core mapping pass. Old level ids are captured and their open views are closed before the
        /// transaction. Inside one transaction each object is filtered and passed to
        /// RevitFactory.CreateElementV2. After the loop the old levels are deleted, site elements
        /// are created, and 3D room separation lines are hidden before Commit.
        /// </summary>
        public void MapCubsToRevit(CubsModel cubsModel, Dictionary<(string Type, string Nature), MapItem> mappingConfigs, Transform scenarioBaseTransform, bool doCreatePlans = true, bool doDeleteExistingLevels = true, bool createSpatialRooms = false)
        {
            // A null model returns before any view is closed or any transaction opened.
            if (cubsModel == null) return;

            Logger.Info($"🔧🔧🔧 MapCubsToRevit STARTED 🔧🔧🔧");
            Logger.Info($"Total elements in model: {cubsModel.Elements.Count}");

            List<ElementId> existingLevels = new List<ElementId>();

            // The views are closed before the main transaction starts, because
            // CloseExistingUIViews may open its own transaction to create a 3D view, and Revit
            // does not allow a second transaction while one is open.
            if (doDeleteExistingLevels)
            {
                IEnumerable<Level> levels = RvtDocument.GetAllLevels();
                existingLevels = levels.Select(x => x.Id).ToList();

                CloseExistingUIViews(existingLevels);
            }

            // Types that are skipped in this pass.
            List<string> skippedTypes = new List<string>
            {
                "stairFlight",
                "verticalPenetrationZone"
            };

            // All element creation, level deletion and site work share this one transaction, so
            // the failure preprocessor's rollback decision covers the whole run.
            using (var t = new Transaction(RvtDocument, "Convert Elements"))
            {
                var sw = Stopwatch.StartNew();
                int created = 0, skipped = 0;
                // One factory serves every element and the site pass, carrying the room-creation
                // flag and the scenario base transform for all of them.
                var factory = new RevitFactory(RvtDocument, cubsModel, mappingConfigs, createSpatialRooms, scenarioBaseTransform);
                t.Start();

                ConfigureFailureHandling(t);


                for (int i = 0; i < cubsModel.Elements.Count; i++)
                {
                    // Logs progress every 250 objects, for example at 250, 500 and 750; the i > 0
                    // test stops an entry at index 0.
                    if (i % 250 == 0 && i > 0)
                    {
                        Logger.Info($"Progress: {i}/{cubsModel.Elements.Count} | created={created}, skipped={skipped} | elapsed={sw.Elapsed}");
                    }

                    var cubsObject = cubsModel.Elements[i];

                    // Skips prototype definitions, and occurrences that have no
                    // prototypeObjectRefId. Occurrences that do reference a prototype carry on to
                    // mapping.
                    if (cubsObject.Prototype != null || (cubsObject.Occurence != null && cubsObject.Occurence["prototypeObjectRefId"] == null))
                    {
                        continue;
                    }

                    // A storey gets its level plan before the residential check, so a residential
                    // storey still gets a plan even though its own element is skipped.
                    if (string.Equals(cubsObject.Type, "storey", StringComparison.OrdinalIgnoreCase))
                    {
                        if (doCreatePlans)
                            factory.GenerateLevelPlanFromStorey(cubsObject);

                        if (!ShouldCreateStoreyElement(cubsModel, cubsObject))
                        {
                            Logger.Info($"Skipping residential storey element: {cubsObject.Name ?? cubsObject.Id.ToString()}");
                            continue;
                        }
                    }

                    // look up through any supporting decomposedBy parents
                    Guid currentId = cubsObject.Id;
                    // Set when any isDecomposedBy ancestor up to and including the first storey is
                    // a prototype or a bare occurrence, so children of such parents are not mapped
                    // on their own.
                    bool parentHasPrototypeOrOccurrence = false;
                    // Stops at a missing relationship, a parent that cannot be found, a
                    // prototype-like parent, or after processing a parent whose type is exactly
                    // "storey". The storey check runs after the prototype check, so a prototype
                    // storey still marks the object.
                    while (cubsModel.TryFindParentId(currentId, "isDecomposedBy", out Guid? parentGuid, out Relationship _))
                    {
                        var parent = cubsModel.GetCubsObjectById(parentGuid.Value);
                        if (parent == null)
                        {
                            break;
                        }

                        if (parent.Prototype != null || (parent.Occurence != null && parent.Occurence["prototypeObjectRefId"] == null))
                        {
                            parentHasPrototypeOrOccurrence = true;
                            break;
                        }

                        currentId = parent.Id;

                        // stop climbing once we hit the storey
                        if (parent.Type == "storey")
                        {
                            break;
                        }
                    }

                    bool suppressBasementOrPodium = IsSuppressedBasementOrPodium(cubsObject);
                    // Spatial corridors and lifts under any of these six type spellings are exempt
                    // from the mapping-config requirement below.
                    bool isSpatialCorridorOrLift = string.Equals(cubsObject.Nature, "spatial", StringComparison.OrdinalIgnoreCase)
                        && (string.Equals(cubsObject.Type, "corridor", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(cubsObject.Type, "clusterCorridor", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(cubsObject.Type, "cluster corridor", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(cubsObject.Type, "liftArea", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(cubsObject.Type, "lift", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(cubsObject.Type, "elevator", StringComparison.OrdinalIgnoreCase));
                    var isSteelJoistCandidate = IsNativeSteelJoistCandidate(cubsObject);

                    // An object is skipped when its type is in skippedTypes, it is a spatial
                    // basement or podium, it has no mapping entry and is neither a corridor or
                    // lift nor a joist candidate, or an ancestor is prototype-like. For example,
                    // spatial "corridor" with no mapping entry still proceeds, while spatial
                    // "podium" never does.
                    if (skippedTypes.Contains(cubsObject.Type)
                        || suppressBasementOrPodium
                        || (!mappingConfigs.ContainsKey((cubsObject.Type, cubsObject.Nature))
                            && !isSpatialCorridorOrLift
                            && !isSteelJoistCandidate)
                        || parentHasPrototypeOrOccurrence)
                    {
                        // Joist candidates bypass the mapping check, so this warning fires only
                        // when a candidate is dropped by skippedTypes or the basement and podium
                        // rule; parent-driven skips stay silent.
                        if (isSteelJoistCandidate && !parentHasPrototypeOrOccurrence)
                        {
                            Logger.WithProperty("cubsObjectId", cubsObject.Id)
                                  .WithProperty("type", cubsObject.Type)
                                  .WithProperty("name", cubsObject.Name)
                                  .WithProperty("nature", cubsObject.Nature)
                                  .WithProperty("productType", cubsObject.GetFacetValue("dynamicFacets.material.value.productType")?.Value<string>())
                                  .Warn("[SteelSection] Steel joist candidate skipped before creation.");
                        }
                        continue;
                    }

                    // A null result means the factory declined or failed to build the object, and
                    // it is counted as skipped.
                    var createdElement = factory.CreateElementV2(cubsObject);

                    if (createdElement is null)
                        skipped++;
                    else
                        created++;

                    if (createdElement is null)
                        continue;
                }
                Logger.Info($"MapCubsToRevit loop done | created={created}, skipped={skipped} | elapsed={sw.Elapsed}");
                Logger.Info($"[DirectShape] Loop done | created={created}, skipped={skipped} | elapsed={sw.Elapsed}");

                // Old levels are removed only after the loop, so the levels and plans built from
                // storeys already exist when the previous ones are deleted.
                if (doDeleteExistingLevels)
                {
                    factory.DeleteExistingLevels(existingLevels);                    
                }

                // Site elements are built in the same transaction and with the same factory, so
                // they share its scenario base transform.
                ProcessSiteElements(cubsModel, factory);

                // Hide pickup/link lines in 3D views
                RevitViewVisibilityUtils.HideRoomSeparationLinesIn3DViews(RvtDocument);

                // Commit runs the failure preprocessor; if any error-level failure was raised
                // anywhere in the run, everything above is rolled back.
                t.Commit();

            }
        }

        /// <summary>
        /// Map the building model with the site scenario transform automatically computed from the site model,
        /// so the visible scenario (base or proposed/alternative) can align without manual testing of base transform.
        /// This forwards the SITE base transform to the existing core mapping method.
        /// </summary>
        public void MapCubsToRevit(
            CubsModel buildingModel,
            Dictionary<(string Type, string Nature), MapItem> mappingConfigs,
            CubsModel siteModel)
        {
            // Null when the site model has no usable building criteria or its transform is
            // identity-like, in which case mapping runs without a base transform. Plans, level
            // deletion and room creation use the core method's defaults.
            Transform scenarioBase = ComputeScenarioBaseTransformFromSite(siteModel);
            if (scenarioBase != null)
                Logger.Info($"[ScenarioAlign] Using SITE base transform: {scenarioBase}");

            MapCubsToRevit(buildingModel, mappingConfigs, scenarioBase);
        }

        /// <summary>
        /// Enhanced DirectShapes mapping path:
        /// - keeps DirectShape geometry fidelity from mesh/extrusion generation,
        /// - applies mapped BIM parameters from mapping.json (FilterParameters/MapParameters),
        /// - creates Revit Rooms for supported spatial families,
        /// - explicitly does NOT create Podium families.
        /// </summary>
        public void MapCubsToRevitDirectShapesPlus(CubsModel cubsModel, Dictionary<(string Type, string Nature), MapItem> mappingConfigs, Transform scenarioBaseTransform, bool doCreatePlans = true, bool doDeleteExistingLevels = true)
        {
            // Differs from the core call only by turning createSpatialRooms on; filtering and site
            // handling are the same.
            Logger.Info("✨✨✨ MapCubsToRevitDirectShapesPlus STARTED: DirectShapes + mapped parameters + room tags, no Podium family instances ✨✨✨");

            // Call the existing core method with createSpatialRooms explicitly enabled
            MapCubsToRevit(cubsModel, mappingConfigs, scenarioBaseTransform, doCreatePlans, doDeleteExistingLevels, createSpatialRooms: true);
        }

        /// <summary>
        /// Map the building model and automatically resolve the proper scenario base transform from the site model.
        /// This wrapper keeps the same behavior as the non-DS path but enables the DS+ enhancements.
        /// </summary>
        public void MapCubsToRevitDirectShapesPlus(
            CubsModel buildingModel,
            Dictionary<(string Type, string Nature), MapItem> mappingConfigs,
            CubsModel siteModel)
        {
            // The transform is resolved as for the plain site overload, and plans and level
            // deletion are requested explicitly.
            Transform scenarioBase = ComputeScenarioBaseTransformFromSite(siteModel);
            if (scenarioBase != null)
                Logger.Info($"[ScenarioAlign][DirectShapesPlus] Using SITE base transform: {scenarioBase}");

            MapCubsToRevitDirectShapesPlus(buildingModel, mappingConfigs, scenarioBase, doCreatePlans: true, doDeleteExistingLevels: true);
        }
        /// <summary>
        /// Entry point for the Family (native element) path.
        /// Routes each non-site CubsObject that passes the discipline filter through
        /// RevitFactory.CreateElementsV3. Storeys still generate level plans, and site elements
        /// are processed after the loop.
        /// </summary>
        public void MapCubsToRevitFamily(CubsModel cubsModel, Dictionary<(string Type, string Nature), MapItem> mappingConfigs, Transform scenarioBaseTransform, bool doCreatePlans = true, bool doDeleteExistingLevels = true, GenerationDiscipline discipline = GenerationDiscipline.All)
        {
            // Unlike MapCubsToRevit there is no null check on cubsModel, so a null model throws
            // here.
            Logger.Info("🚀🚀🚀 MapCubsToRevitFamily STARTED 🚀🚀🚀");
            Logger.Info($"Total elements in model: {cubsModel.Elements.Count}");
            Logger.Info($"[DisciplineGeneration] Active discipline filter: {discipline}");

            List<ElementId> existingLevels = new List<ElementId>();

            // Level ids are captured and their open views closed before the main transaction, for
            // the same nesting reason as in MapCubsToRevit.
            if (doDeleteExistingLevels)
            {
                IEnumerable<Level> levels = RvtDocument.GetAllLevels();
                existingLevels = levels.Select(x => x.Id).ToList();

                CloseExistingUIViews(existingLevels);
            }

            List<string> skippedTypes = new List<string>
            {
                "stairFlight",
                "verticalPenetrationZone"
            };

            using (var t = new Transaction(RvtDocument, "Convert Elements"))
            {
                // Room creation is always on in this path.
                var factory = new RevitFactory(RvtDocument, cubsModel, mappingConfigs, createSpatialRooms: true, scenarioBaseTransform);

                t.Start();

                ConfigureFailureHandling(t);

                var sw = Stopwatch.StartNew();
                int created = 0, skipped = 0;

                for (int i = 0; i < cubsModel.Elements.Count; i++)
                {
                    if (i % 250 == 0 && i > 0)
                        Logger.Info($"[Native] Progress: {i}/{cubsModel.Elements.Count} | created={created}, skipped={skipped} | elapsed={sw.Elapsed}");

                    var cubsObject = cubsModel.Elements[i];

                    // The same prototype and bare-occurrence skip as the core path.
                    if (cubsObject.Prototype != null || (cubsObject.Occurence != null && cubsObject.Occurence["prototypeObjectRefId"] == null))
                        continue;

                    if (string.Equals(cubsObject.Type, "storey", StringComparison.OrdinalIgnoreCase))
                    {
                        if (doCreatePlans)
                            factory.GenerateLevelPlanFromStorey(cubsObject);

                        // The residential storey check runs before the discipline filter.
                        if (!ShouldCreateStoreyElement(cubsModel, cubsObject))
                        {
                            Logger.Info($"Skipping residential storey element: {cubsObject.Name ?? cubsObject.Id.ToString()}");
                            continue;
                        }
                    }

                    // Runs after storey handling, so storeys still produce level plans even when
                    // the discipline excludes them. Objects refused here count toward skipped.
                    if (!ShouldIncludeForDiscipline(cubsObject, discipline))
                    {
                        skipped++;
                        continue;
                    }

                    Guid currentId = cubsObject.Id;
                    bool parentHasPrototypeOrOccurrence = false;
                    // The same ancestor climb as in MapCubsToRevit, ending at the first storey, a
                    // missing parent or a prototype-like parent.
                    while (cubsModel.TryFindParentId(currentId, "isDecomposedBy", out Guid? parentGuid, out Relationship _))
                    {
                        var parent = cubsModel.GetCubsObjectById(parentGuid.Value);
                        if (parent == null)
                            break;

                        if (parent.Prototype != null || (parent.Occurence != null && parent.Occurence["prototypeObjectRefId"] == null))
                        {
                            parentHasPrototypeOrOccurrence = true;
                            break;
                        }

                        currentId = parent.Id;

                        if (parent.Type == "storey")
                            break;
                    }

                    bool suppressBasementOrPodium = IsSuppressedBasementOrPodium(cubsObject);
                    var isSteelJoistCandidate = IsNativeSteelJoistCandidate(cubsObject);

                    // There is no corridor or lift exemption here, so spatial corridors and lifts
                    // need a mapping entry in this path; joist candidates still bypass it.
                    if (skippedTypes.Contains(cubsObject.Type)
                        || suppressBasementOrPodium
                        || (!mappingConfigs.ContainsKey((cubsObject.Type, cubsObject.Nature))
                            && !isSteelJoistCandidate)
                        || parentHasPrototypeOrOccurrence)
                    {
                        if (isSteelJoistCandidate && !parentHasPrototypeOrOccurrence)
                        {
                            Logger.WithProperty("cubsObjectId", cubsObject.Id)
                                  .WithProperty("type", cubsObject.Type)
                                  .WithProperty("name", cubsObject.Name)
                                  .WithProperty("nature", cubsObject.Nature)
                                  .WithProperty("productType", cubsObject.GetFacetValue("dynamicFacets.material.value.productType")?.Value<string>())
                                  .Warn("[SteelSection] Steel joist candidate skipped before native creation.");
                        }
                        continue;
                    }

                    // The factory may return several elements for one object; an object yielding
                    // three elements adds three to created, while a null or empty list adds one to
                    // skipped.
                    List<Element> natives = factory.CreateElementsV3(cubsObject);
                    if (natives == null || natives.Count == 0)
                    {
                        skipped++;
                        continue;
                    }

                    created += natives.Count;
                }

                Logger.Info($"[Native] Loop done | created={created}, skipped={skipped} | elapsed={sw.Elapsed}");

                // Old levels are deleted after new ones exist, as in the core path.
                if (doDeleteExistingLevels)
                    factory.DeleteExistingLevels(existingLevels);

                ProcessSiteElements(cubsModel, factory);

                // Hide pickup/link lines in 3D views
                RevitViewVisibilityUtils.HideRoomSeparationLinesIn3DViews(RvtDocument);

                t.Commit();
            }
        }

        /// <summary>
        /// SITE-aware overload: resolves the scenario base transform automatically from the
        /// site and routes to the native CreateElementsV3 path.
        /// </summary>
        public void MapCubsToRevitFamily(CubsModel buildingModel, Dictionary<(string Type, string Nature), MapItem> mappingConfigs, CubsModel siteModel, bool doCreatePlans = true, bool doDeleteExistingLevels = true, GenerationDiscipline discipline = GenerationDiscipline.All)
        {
            // Same transform resolution as the other site overloads; the other arguments pass
            // through unchanged.
            Transform scenarioBase = ComputeScenarioBaseTransformFromSite(siteModel);
            if (scenarioBase != null)
                Logger.Info($"[ScenarioAlign][Native] Using SITE base transform: {scenarioBase}");

            MapCubsToRevitFamily(buildingModel, mappingConfigs, scenarioBase, doCreatePlans, doDeleteExistingLevels, discipline);
        }

        /// <summary>
        /// Try to locate a building criteria (buildingSpaceCriteria, building, or a building-typed criteria)
        /// inside the SITE CUBS model and compute the relative transform from that criteria's local space
        /// to world space. Returns null when none is found or the transform is identity-like.
        /// </summary>
        private static Transform ComputeScenarioBaseTransformFromSite(CubsModel siteModel)
        {
            // A null model, a null element list or an empty list gives null, meaning no base
            // transform.
            if (siteModel == null || siteModel.Elements == null || siteModel.Elements.Count == 0)
                return null;

            // Searched in priority order: a "buildingSpaceCriteria" element, then a "building"
            // element, then any element whose type contains "building" and whose nature is
            // "criteria", for example "buildingCriteria". Each search takes the first match in
            // model order.
            var criteria = siteModel.Elements
                                .FirstOrDefault(e => string.Equals(e.Type, "buildingSpaceCriteria", StringComparison.OrdinalIgnoreCase))
                            ?? siteModel.Elements
                                .FirstOrDefault(e => string.Equals(e.Type, "building", StringComparison.OrdinalIgnoreCase))
                            ?? siteModel.Elements
                                .FirstOrDefault(e => e.Type?.IndexOf("building", StringComparison.OrdinalIgnoreCase) >= 0 && string.Equals(e.Nature, "criteria", StringComparison.OrdinalIgnoreCase));

            if (criteria == null)
                return null;

            try
            {
                var tx = siteModel.FindRelativeTransformForSite(criteria.Id); // transform from criteria -> world

                // An identity-like result is reported as null, so callers treat it the same as
                // having no transform.
                if (IsIdentityLike(tx))
                    return null;
                return tx;
            }
            catch
            {
                // Any exception from the lookup is swallowed and gives null, so mapping continues
                // without a base transform.
                return null;
            }
        }

        /// <summary>
        /// A null transform counts as identity. Otherwise each position axis must be within 1e-6 of
        /// zero and the rotation must equal Quaternion.Identity exactly. For example, position (0,
        /// 0, 0.0000005) with identity rotation counts as identity-like, while any rotation off
        /// identity by even a tiny amount does not.
        /// </summary>
        private static bool IsIdentityLike(Transform tx)
        {
            if (tx == null) return true;
            return Math.Abs(tx.Position.X) < 1e-6f
                && Math.Abs(tx.Position.Y) < 1e-6f
                && Math.Abs(tx.Position.Z) < 1e-6f
                && tx.Rotation == System.Numerics.Quaternion.Identity;
        }

        /// <summary>
        /// Compute the relative transform of the site layout criteria.
        /// Returns the identity transform if no site layout criteria is found.
        /// </summary>
        private static Transform ComputeSiteBaseTransform(CubsModel siteModel)
        {
            // Uses the first "siteLayoutCriteria" element, ignoring case. When none exists,
            // Transform.Identity is returned rather than null. Unlike
            // ComputeScenarioBaseTransformFromSite, exceptions from the lookup are not caught
            // here.
            var criteria = siteModel.Elements.FirstOrDefault(
                e => string.Equals(e.Type, "siteLayoutCriteria", StringComparison.OrdinalIgnoreCase));

            if (criteria == null)
                return Transform.Identity;

            return siteModel.FindRelativeTransformForSite(criteria.Id);
        }

        /// <summary>
        /// Site-only path: applies the scenario transform and creates
        /// zones/parking/boundary/pathways; skips building elements.
        /// </summary>
        public void MapSiteElementsOnly(CubsModel siteModel, Dictionary<(string Type, string Nature), MapItem> mappingConfigs, Transform scenarioBaseTransform = null)
        {
            // A null model, or an active family document, returns before any transaction is
            // opened.
            if (siteModel == null)
                return;

            if (RvtDocument.IsFamilyDocument)
            {
                Logger.Warn("MapSiteElementsOnly skipped because the active document is a Family document.");
                return;
            }

            Logger.Info($"🌐🌐🌐 MapSiteElementsOnly STARTED 🌐🌐🌐");

            using (var t = new Transaction(RvtDocument, "Convert Site Elements"))
            {
                // No level creation: level lines and storeys are building-only
                var factory = new RevitFactory(RvtDocument, siteModel, mappingConfigs, createSpatialRooms: false, scenarioBaseTransform);

                t.Start();

                ConfigureFailureHandling(t);

                // The site pass does its own selection, so only objects passing the site
                // predicates below are created.
                ProcessSiteElements(siteModel, factory);

                // Hide pickup/link lines in 3D views
                RevitViewVisibilityUtils.HideRoomSeparationLinesIn3DViews(RvtDocument);

                t.Commit();
            }

            Logger.Info("🏁 MapSiteElementsOnly DONE");
        }

        /// <summary>
        /// Basement and podium element generation is disabled; this only logs that nothing is created.
        /// </summary>
        public void MapBasementPodiumOnly(
            CubsModel siteModel,
            Dictionary<(string Type, string Nature), MapItem> mappingConfigs,
            Transform scenarioBaseTransform = null)
        {
            // Only logs: no transaction is opened and the model, mappings and transform are not
            // read.
            Logger.Info("🏗️🏗️🏗️ MapBasementPodiumOnly STARTED 🏗️🏗️🏗️");
            Logger.Info("LANROLIA-30085: basement and podium element generation is disabled. No elements will be created.");
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Finds every view whose generating level is among the levels about to be deleted and
        /// closes those that are open in the UI. When exactly one UI view is open, the active view
        /// first moves to the "{3D}" view, creating an isometric one if needed, so a view stays
        /// open after the level views close.
        /// </summary>
        private void CloseExistingUIViews(List<ElementId> existingLevels)
        {
            IEnumerable<View> existingViews = RvtDocument
                .GetAllElementsOfClass(typeof(View))
                .Cast<View>();

            List<View> viewsToClose = new List<View>();

            foreach (var view in existingViews)
            {
                if (view.GenLevel != null && existingLevels.Contains(view.GenLevel.Id))
                    viewsToClose.Add(view);
            }

            var openViews = RvtUIDocument.GetOpenUIViews();

            if (openViews.Count == 1)
            {
                // The 3D view is matched by the exact name "{3D}".
                var view3d = RvtDocument.GetAllElementsOfClass(typeof(View3D))
                    .FirstOrDefault(f => f.Name == "{3D}") as View3D;

                if (view3d is null)
                {
                    // This is a separate, committed transaction, which is why callers run this
                    // method before opening their main transaction.
                    using (var t = new Transaction(RvtDocument, "Create View"))
                    {
                        t.Start();
                        ConfigureFailureHandling(t);
                        // Uses the first three-dimensional view family type found by
                        // GetDefaultViewFamilyType.
                        view3d = View3D.CreateIsometric(RvtDocument, GetDefaultViewFamilyType(RvtDocument));
                        RvtDocument.Regenerate();
                        t.Commit();
                    }
                }

                RvtUIDocument.ActiveView = view3d;
            }

            // Only open views whose ViewId belongs to a level being deleted are closed; other open
            // views stay.
            foreach (var openView in openViews)
            {
                if (viewsToClose.Any(v => v.Id.Equals(openView.ViewId)))
                    openView.Close();
            }
        }

        /// <summary>
        /// Creates the site elements (planning envelopes, zones, boundaries, parking lots and driveways)
        /// in a fixed order.
        /// </summary>
        private void ProcessSiteElements(CubsModel cubsModel, RevitFactory factory)
        {
            // Force document regeneration before processing site elements
            try
            {
                RvtDocument.Regenerate();
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Regenerate before site elements failed");
            }

            Logger.Info($"=== PROCESSING SITE ELEMENTS (boundary={ENABLE_SITE_BOUNDARY}, zones={ENABLE_SITE_ZONES}, pathways={ENABLE_SITE_PATHWAYS}) ===");
            Logger.Info($"Total elements in model: {cubsModel.Elements.Count}");

            // Objects matching any of the five site predicates are ranked: planning envelopes 0,
            // spatial zones 1, space boundaries and parking lots 2, driveways 3. OrderBy is
            // stable, so objects of equal rank keep model order. An object matching several
            // predicates takes the first matching rank; for example, a criteria object with a site
            // boundary and a pathType of "driveway" ranks 0.
            var siteElements = cubsModel.Elements.Where(e =>
                IsSpacePlanningEnvelopeElement(e) ||
                IsSpatialZoneElement(e) ||
                IsSpaceBoundaryElement(e) ||
                IsParkingLotEnvelopeElement(e) ||
                IsDrivewayElement(e)
            ).OrderBy(e =>
            {
                if (IsSpacePlanningEnvelopeElement(e)) return 0;
                if (IsSpatialZoneElement(e)) return 1;
                if (IsSpaceBoundaryElement(e) || IsParkingLotEnvelopeElement(e)) return 2;
                if (IsDrivewayElement(e)) return 3;
                return 9;
            }).ToList();

            Logger.Info($"Site elements detected: {siteElements.Count}");

            // A diagnostic pass that only logs each selected object's type, zone type, path type
            // and geometry type before any creation.
            foreach (var se in siteElements)
            {
                var zoneType = se.DynamicFacets?["type"]?.ToString() ?? "NULL";
                // The pathType is read through the criteria indexer first; only when that gives an
                // empty or blank string is the PathType member tried.
                var pathTypeRaw = ToSafeString(se.Criteria?["pathType"]);        // try direct first
                if (string.IsNullOrWhiteSpace(pathTypeRaw))
                {
                    pathTypeRaw = ToSafeString(se.Criteria?.PathType);      // dynamic fallback (may not exist)
                }
                var geomType = se.Geometry?.Primary?.Type.ToString() ?? "NULL";

                Logger.Info($"  -> {se.Name ?? se.Id.ToString()} | Type={se.Type}, Nature={se.Nature}, zoneType={zoneType}, criteria.pathType={pathTypeRaw}, geom={geomType}");
            }

            foreach (var siteObject in siteElements)
            {
                // Each object has its own try block, so an exception for one is logged and the
                // rest are still attempted; failures Revit records inside the transaction are
                // still judged by the preprocessor at commit.
                try
                {
                    var siteElement = factory.CreateSiteElement(siteObject);
                    if (siteElement == null)
                    {
                        Logger.Warn($"CreateSiteElement returned null: {siteObject.Name ?? siteObject.Id.ToString()}");
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Failed site element {siteObject.Id}: {ex.Message}");
                    Logger.Error(ex.StackTrace);
                }
            }

            Logger.Info($"=== END SITE ELEMENTS ===");
        }

        /// <summary>
        /// Returns the first ViewFamilyType of the ThreeDimensional family in collector order, or
        /// InvalidElementId when the document has none.
        /// </summary>
        internal static ElementId GetDefaultViewFamilyType(Document doc)
        {
            var ftypes = new FilteredElementCollector(doc);
            ftypes.OfClass(typeof(ViewFamilyType));
            foreach (ViewFamilyType ft in ftypes)
            {
                if (ft.ViewFamily == ViewFamily.ThreeDimensional) return ft.Id;
            }
            return ElementId.InvalidElementId;
        }
        #endregion

        /// <summary>
        /// Null becomes an empty string, so callers can Trim and compare without null checks.
        /// </summary>
        internal static string ToSafeString(object o) => o?.ToString() ?? "";

        /// <summary>
        /// True for types "driveway", "pathwayCriteria", "pathway" or "path" (ignoring case), or
        /// for any object whose criteria carries a non-null pathType through the indexer or the
        /// PathType member.
        /// </summary>
        internal static bool IsPathwayCubsObject(CubsObject e)
        {
            // Include actual driveway / sidewalk / pathway elements
            if (string.Equals(e.Type, "driveway", StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(e.Type, "pathwayCriteria", StringComparison.OrdinalIgnoreCase)
             || string.Equals(e.Type, "pathway", StringComparison.OrdinalIgnoreCase)
             || string.Equals(e.Type, "path", StringComparison.OrdinalIgnoreCase))
                return true;

            // plus any criteria space with pathType set
            return e.Criteria?["pathType"] != null || e.Criteria?.PathType != null;
        }

        /// <summary>
        /// Type "driveway" is enough on its own. Otherwise the object must be a pathway, and its
        /// pathType, read from the indexer with the member as fallback, must equal "driveway" after
        /// trimming and lower-casing. For example, a "pathway" with pathType " Driveway " passes,
        /// while one with "sidewalk" fails. ProcessSiteElements picks up pathways only through this
        /// test.
        /// </summary>
        internal static bool IsDrivewayElement(CubsObject e)
        {
            if (string.Equals(e.Type, "driveway", StringComparison.OrdinalIgnoreCase))
                return true;
            if (!IsPathwayCubsObject(e))
                return false;

            object rawPathType = e.Criteria?["pathType"];
            string pathTypeRaw = ToSafeString(rawPathType);
            object rawPathTypeFallback = e.Criteria?.PathType;
            string pathTypeFallback = ToSafeString(rawPathTypeFallback);
            var normalized = (pathTypeRaw != "" ? pathTypeRaw : pathTypeFallback).Trim().ToLowerInvariant();
            return normalized == "driveway";
        }

        /// <summary>
        /// Requires type "zone" and nature "spatial", ignoring case, and then an exact,
        /// case-sensitive zone type of "buildZone", "noBuildZone" or "landscapingArea".
        /// </summary>
        internal static bool IsSpatialZoneElement(CubsObject e)
        {
            if (!string.Equals(e.Type, "zone", StringComparison.OrdinalIgnoreCase)) return false;
            if (!string.Equals(e.Nature, "spatial", StringComparison.OrdinalIgnoreCase)) return false;

            var zoneType = e.DynamicFacets?["type"]?.ToString();

            return zoneType == "buildZone" || zoneType == "noBuildZone" || zoneType == "landscapingArea";
        }

        /// <summary>
        /// Requires nature "criteria" and type "SpatialNodeCriteria", then either a developmentType
        /// of "genericSurface" or a name starting with "Generic Surface", both ignoring case and
        /// surrounding spaces.
        /// </summary>
        internal static bool IsSpaceBoundaryElement(CubsObject e)
        {
            if (!string.Equals(e.Nature, "criteria", StringComparison.OrdinalIgnoreCase)) return false;
            if (!string.Equals(e.Type, "SpatialNodeCriteria", StringComparison.OrdinalIgnoreCase)) return false;

            var developmentType = ToSafeString(e.DynamicFacets?["developmentType"]).Trim();
            if (developmentType.Equals("genericSurface", StringComparison.OrdinalIgnoreCase)) return true;

            var name = ToSafeString(e.Name).Trim();
            return name.StartsWith("Generic Surface", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Spatial only. Type "parkingLot" is enough; otherwise the facet type must be "Car
        /// Parking" and the primary geometry type must be named "Extrusion2d", ignoring case.
        /// </summary>
        internal static bool IsParkingLotEnvelopeElement(CubsObject e)
        {
            if (!string.Equals(e.Nature, "spatial", StringComparison.OrdinalIgnoreCase)) return false;
            if (string.Equals(e.Type, "parkingLot", StringComparison.OrdinalIgnoreCase)) return true;

            var zoneType = ToSafeString(e.DynamicFacets?["type"]).Trim();
            return zoneType.Equals("Car Parking", StringComparison.OrdinalIgnoreCase)
                && string.Equals(e.Geometry?.Primary?.Type.ToString(), "Extrusion2d", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A spatial "planningEnvelope" matches directly; any criteria object matches when its
        /// criteria hold a boundary point list passing HasSiteBoundaryRectangle.
        /// </summary>
        internal static bool IsSpacePlanningEnvelopeElement(CubsObject e)
        {
            if (string.Equals(e.Nature, "spatial", StringComparison.OrdinalIgnoreCase) && string.Equals(e.Type, "planningEnvelope", StringComparison.OrdinalIgnoreCase)) return true;

            return string.Equals(e.Nature, "criteria", StringComparison.OrdinalIgnoreCase)
                && HasSiteBoundaryRectangle(e);
        }

        /// <summary>
        /// Takes the first of eight JSON paths that yields an array. When its first item is itself
        /// an array, the list is treated as a list of polygons and the first polygon must have at
        /// least three entries; otherwise the list itself must. For example, [[a, b, c, d]] passes
        /// with four points, while [a, b] fails. Criteria that are not a JObject, and any
        /// exception, give false.
        /// </summary>
        internal static bool HasSiteBoundaryRectangle(CubsObject e)
        {
            try
            {
                if (e.Criteria is not Newtonsoft.Json.Linq.JObject criteria) return false;

                var boundaryPoints =
                    (criteria.SelectToken("siteBoundary.value") as Newtonsoft.Json.Linq.JArray)
                    ?? (criteria.SelectToken("siteBoundary.profile.performance.outerLoop") as Newtonsoft.Json.Linq.JArray)
                    ?? (criteria.SelectToken("siteBoundary.profile.outerLoop") as Newtonsoft.Json.Linq.JArray)
                    ?? (criteria.SelectToken("siteBoundary.outerLoop") as Newtonsoft.Json.Linq.JArray)
                    ?? (criteria.SelectToken("siteBoundary") as Newtonsoft.Json.Linq.JArray)
                    ?? (criteria.SelectToken("geometry.value.profile.performance.outerLoop") as Newtonsoft.Json.Linq.JArray)
                    ?? (criteria.SelectToken("geometry.value.profile.outerLoop") as Newtonsoft.Json.Linq.JArray)
                    ?? (criteria.SelectToken("geometry.value.outerLoop") as Newtonsoft.Json.Linq.JArray);
                if (boundaryPoints == null) return false;

                Newtonsoft.Json.Linq.JArray firstPolygon = boundaryPoints.Count > 0 && boundaryPoints[0] is Newtonsoft.Json.Linq.JArray
                    ? boundaryPoints[0] as Newtonsoft.Json.Linq.JArray
                    : null;
                if (firstPolygon != null) return firstPolygon.Count >= 3;

                return boundaryPoints.Count >= 3;
            }
            catch
            {
                return false;
            }
        }
    }
}
