/*
 * Imports a model from a JSON file that the user chooses into the active Revit document. Execute
 * records the Revit version and sets up logging, then asks for a file. It parses the file whether
 * or not the model is wrapped under "data", and builds a mapping dictionary from the mapping
 * config. DetectLoadedJsonModelKind then classifies the model, which selects one of three
 * MapperService.MapCubsToRevit calls. A site view is passed as its own site. A building view uses
 * a site model fetched through the current session when one can be had, and otherwise gets a null
 * transform. Any exception is logged and the logs are shown, its text is returned as the message,
 * and the result is Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Podium.Shared.Models;
using Podium.Shared.Services;
using brabedex.Dtos;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.CubsModel.CubsObject.Geometry.Primitives;
using brabedex.Models.Mapper;
using brabedex.Services.Mapper;
using brabedex.Services.Model;
using brabedex.Utils;
using System.Collections.Generic;
using System.Linq;

namespace brabedex
{
    /// <summary>
    /// With Manual mode, Revit opens no transaction for the command, so any model edits must open
    /// their own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class LoadByJsonCommand : IExternalCommand
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public Result Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            try
            {
                // The version is stored before SetupLogger runs, so it is already set when the
                // logger is configured.
                Constants.REVIT_VERSION = commandData.Application.Application.VersionNumber;

                Utils.Utils.SetupLogger();

                UIDocument uidoc = commandData.Application.ActiveUIDocument;

                OpenFileDialog dlg = new OpenFileDialog
                {
                    Title = "Load Podium Model JSON",
                    Filter = "Podium Model JSON (*.json)|*.json|All files (*.*)|*.*",
                    CheckFileExists = true,
                    Multiselect = false
                };

                // This OpenFileDialog comes from Microsoft.Win32, so ShowDialog returns a nullable
                // bool. Both false and null count as cancel, and the command returns Cancelled
                // without showing any logs.
                bool? result = dlg.ShowDialog();
                if (result != true)
                    return Result.Cancelled;

                string filePath = dlg.FileName;

                CubsModel cubsModel = LoadCubsModelFromJson(filePath);

                // JObject.Load already throws on a file whose root is not a JSON object. A null
                // here means the parsed object did not bind to a model.
                if (cubsModel == null)
                {
                    throw new Exception("Failed to load model JSON. The file did not contain a valid Podium CUBS model.");
                }

                // The mapping config is loaded and keyed before detection, so a missing or
                // duplicate config entry fails the command whichever import path would have run.
                MapperConfig configMap = Utils.Utils.LoadMappingConfigFileFromFolder();

                // Keyed by the (Type, Nature) pair. Two config items with the same pair make
                // ToDictionary throw, which ends in the catch below.
                var mappingDict = configMap.MappingItems
                    .ToDictionary(i =>
                    (
                        i.FromType.Type,
                        i.FromType.Nature
                    )
                    );

                var mapper = new MapperService(uidoc);

                // The kind decides only which mapping call runs. Every path uses the same mapper
                // and the same mapping dictionary.
                LoadedJsonModelKind modelKind = DetectLoadedJsonModelKind(cubsModel);

                Logger
                    .WithProperty("filePath", filePath)
                    .WithProperty("elements", cubsModel.Elements?.Count ?? 0)
                    .WithProperty("relationships", cubsModel.Relationships?.Count ?? 0)
                    .WithProperty("modelKind", modelKind.ToString())
                    .Info("[LoadModelJson] Loaded JSON model. Routing to DirectShape-only Podium import pipeline.");

                // In the site-view case, the same model is passed both as buildingModel and,
                // positionally, as the site-model argument. A site view therefore supplies its own
                // alignment.
                if (modelKind == LoadedJsonModelKind.SiteView)
                {
                    Logger.Info("[LoadModelJson] Site-view JSON detected. Running full site DirectShape import.");

                    mapper.MapCubsToRevit(
                        buildingModel: cubsModel,
                        mappingConfigs: mappingDict,
                        cubsModel);
                }
                else
                {
                    Logger.Info("[LoadModelJson] Building-view JSON detected. Running building DirectShape import.");

                    // Prefer normal building-view behavior if building JSON already contains enough placement information.
                    CubsModel siteModel = TryLoadSiteModelForBuildingJson(cubsModel);

                    // A null here covers three cases: no siteModelId, no active session, or a
                    // failed fetch, which TryLoadSiteModelForBuildingJson has already logged.
                    if (siteModel != null)
                    {
                        Logger
                            .WithProperty("siteModelId", cubsModel.SiteModelId)
                            .Info("[LoadModelJson] Building JSON has a siteModelId and the site model was fetched. Applying normal building-view alignment.");

                        mapper.MapCubsToRevit(
                            buildingModel: cubsModel,
                            mappingConfigs: mappingDict,
                            siteModel: siteModel);
                    }
                    else
                    {
                        Logger.Info("[LoadModelJson] No site model is available for this building JSON. Importing building DirectShapes using the JSON-local coordinates.");

                        // The null is cast to the plugin's own Transform type. That selects the
                        // MapCubsToRevit overload whose third parameter is that Transform, because
                        // a bare null would be ambiguous while Autodesk.Revit.DB also defines a
                        // Transform.
                        mapper.MapCubsToRevit(
                            cubsModel,
                            mappingDict,
                            (Models.CubsModel.CubsObject.Geometry.Primitives.Transform)null,
                            true,
                            true,
                            false);
                    }
                }



                Logger.Info("[LoadModelJson] DirectShape-only JSON import completed successfully.");

                // Logs are shown on success as well as on failure.
                Utils.Utils.DisplayLogs();

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "[LoadModelJson] JSON DirectShape import failed.");
                Utils.Utils.DisplayLogs();
                // When Failed is returned, Revit shows this message text to the user.
                message = ex.Message;

                return Result.Failed;
            }
        }

        private static CubsModel LoadCubsModelFromJson(string filePath)
        {
            // The using declarations dispose the JSON reader, the stream reader and the file
            // stream in reverse order when the method returns.
            using var fileStream = new FileStream(
                filePath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read,
                4096,
                useAsync: true);

            using var streamReader = new StreamReader(fileStream);
            using var jsonReader = new JsonTextReader(streamReader);

            var serializer = new JsonSerializer();

            // Podium "Download as JSON" wraps the model under "data":
            //
            // {
            //   "user": null,
            //   "data": {
            //     "schemaVersion": "1.0.3",
            //     "sRID": "SRID_32647",
            //     "elements": [...],
            //     "relationships": [...]
            //   }
            // }
            //
            // Other flows can still pass the raw CubsModel directly, so keep both paths.
            var rootObject = JObject.Load(jsonReader);

            CubsModel cubsModel;

            // The "data" key is matched case-insensitively and only counts when its value is not
            // JSON null. For example, {"user":null,"data":null} takes the else branch and is read
            // as a bare model. Its missing element and relationship lists are then replaced with
            // empty ones.
            if (rootObject.TryGetValue("data", StringComparison.OrdinalIgnoreCase, out var dataToken)
                && dataToken != null
                && dataToken.Type != JTokenType.Null)
            {
                // The whole root object, not just the data token, is deserialized into ModelDto,
                // and the model is taken from its Data property.
                var modelDto = rootObject.ToObject<ModelDto>(serializer);
                cubsModel = modelDto?.Data;
            }
            else
            {
                cubsModel = rootObject.ToObject<CubsModel>(serializer);
            }

            if (cubsModel != null)
            {
                // The null lists are replaced with empty ones, so later code can count or
                // enumerate them without null checks.
                cubsModel.Elements ??= new System.Collections.Generic.List<CubsObject>();
                cubsModel.Relationships ??= new System.Collections.Generic.List<Relationship>();
            }

            return cubsModel;
        }

        /// <summary>
        /// The checks run in a fixed order and the first match wins, with every type comparison
        /// ignoring case. An empty or missing element list means BuildingView. Any "project"
        /// element, or any of the listed criteria or envelope types, means SiteView. So does a
        /// "building" element with at least one proxy entry. More than one building-like element
        /// together with any type containing "site" also means SiteView. For example, two
        /// "buildingSection" elements plus one "siteBoundary" element give SiteView, while a single
        /// "building" element with no proxies and no site-like type gives BuildingView.
        /// </summary>
        private static LoadedJsonModelKind DetectLoadedJsonModelKind(CubsModel cubsModel)
        {
            if (cubsModel?.Elements == null || cubsModel.Elements.Count == 0)
            {
                return LoadedJsonModelKind.BuildingView;
            }

            bool hasProjectContext =
                cubsModel.Elements.Any(e => string.Equals(e.Type, "project", StringComparison.OrdinalIgnoreCase));

            bool hasSiteCriteria =
                cubsModel.Elements.Any(e => string.Equals(e.Type, "siteLayoutCriteria", StringComparison.OrdinalIgnoreCase))
                || cubsModel.Elements.Any(e => string.Equals(e.Type, "siteAccessCriteria", StringComparison.OrdinalIgnoreCase))
                || cubsModel.Elements.Any(e => string.Equals(e.Type, "boundaryBufferCriteria", StringComparison.OrdinalIgnoreCase))
                || cubsModel.Elements.Any(e => string.Equals(e.Type, "planningEnvelopeCriteria", StringComparison.OrdinalIgnoreCase))
                || cubsModel.Elements.Any(e => string.Equals(e.Type, "planningEnvelope", StringComparison.OrdinalIgnoreCase))
                || cubsModel.Elements.Any(e => string.Equals(e.Type, "parkingCriteria", StringComparison.OrdinalIgnoreCase))
                || cubsModel.Elements.Any(e => string.Equals(e.Type, "pathwayCriteria", StringComparison.OrdinalIgnoreCase));

            if (hasProjectContext || hasSiteCriteria)
            {
                return LoadedJsonModelKind.SiteView;
            }

            bool hasBuildingWithProxyChildren =
                cubsModel.Elements.Any(e =>
                    string.Equals(e.Type, "building", StringComparison.OrdinalIgnoreCase)
                    && e.Proxy != null
                    && e.Proxy.ProxyInfo != null
                    && e.Proxy.ProxyInfo.Count > 0);

            if (hasBuildingWithProxyChildren)
            {
                return LoadedJsonModelKind.SiteView;
            }

            int buildingLikeCount = cubsModel.Elements.Count(e =>
                string.Equals(e.Type, "building", StringComparison.OrdinalIgnoreCase)
                || string.Equals(e.Type, "buildingSection", StringComparison.OrdinalIgnoreCase)
                || string.Equals(e.Type, "buildingComplexCriteria", StringComparison.OrdinalIgnoreCase)
                || string.Equals(e.Type, "buildingSpaceCriteria", StringComparison.OrdinalIgnoreCase));

            // This is a substring test, so any type containing those four letters counts,
            // including one that begins with "composite". A null Type is treated as empty text.
            bool hasSiteContext = cubsModel.Elements.Any(e =>
                (e.Type ?? string.Empty).IndexOf("site", StringComparison.OrdinalIgnoreCase) >= 0);

            if (buildingLikeCount > 1 && hasSiteContext)
            {
                return LoadedJsonModelKind.SiteView;
            }

            // A building-view JSON may not have "building" as its root Cubs type.
            // Treat that as a building-view import and fetch/apply the site transform when possible.
            if (cubsModel.SiteModelId != Guid.Empty)
            {
                return LoadedJsonModelKind.BuildingView;
            }

            return LoadedJsonModelKind.BuildingView;
        }

        /// <summary>
        /// The method returns null when there is no siteModelId, when there is no active session,
        /// or when the fetch throws; a thrown error is only logged as a warning. Otherwise it
        /// returns whatever GetModel produces.
        /// </summary>
        private static CubsModel TryLoadSiteModelForBuildingJson(CubsModel buildingModel)
        {
            try
            {
                if (buildingModel == null || buildingModel.SiteModelId == Guid.Empty)
                {
                    return null;
                }

                // The session's auth data is only checked for presence here and is not passed to
                // ModelService.
                AuthDto authData = SessionManager.Instance.GetAuth();

                if (authData == null)
                {
                    Logger.Warn("[LoadModelJson] Building JSON has siteModelId, but there is no active Podium session. Site transform will not be fetched.");
                    return null;
                }

                var modelService = new ModelService();
                return modelService.GetModel(buildingModel.SiteModelId.ToString());
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "[LoadModelJson] Failed to fetch site model for building JSON. Continuing with JSON-local coordinates.");
                return null;
            }
        }

        /// <summary>
        /// These are the two outcomes of DetectLoadedJsonModelKind, and they choose the mapping
        /// call in Execute.
        /// </summary>
        private enum LoadedJsonModelKind
        {
            SiteView,
            BuildingView
        }
    }
}
