/*
 * Asks for a model ID, fetches that model through ModelService and maps it into the active
 * document as families with MapCubsToRevitFamily, for all disciplines. If the fetched model is a
 * building model whose building object lists proxy entries, the model named by the first entry is
 * fetched and mapped, with the original model passed third. Otherwise the fetched model is mapped
 * with a null transform. An active session is required. Errors are logged and displayed, and the
 * command returns Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using NLog;
using Podium.Shared.Services;
using Podium.Shared.Models;
using brabedex.Dtos;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.CubsModel.CubsObject.Geometry.Primitives;
using brabedex.Models.Mapper;
using brabedex.Services.Mapper;
using brabedex.Services.Model;
using brabedex.Utils;
using System;
using System.Linq;

namespace brabedex
{
    [Transaction(TransactionMode.Manual)]
    public class LoadByModelIdCommand : IExternalCommand
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public Result Execute(
      ExternalCommandData commandData,
      ref string message,
      ElementSet elements)
        {
            try
            {
                // InputBox returns an empty string both on Cancel and when nothing is typed.
                string modelId = Microsoft.VisualBasic.Interaction.InputBox(
                    "Enter Model ID :",
                    "modelhub.example",
                    "",
                    -1,
                    -1);

                // An empty ID ends the command as Succeeded before the version is stored or
                // logging is set up.
                if (modelId == "")
                    return Result.Succeeded;

                Constants.REVIT_VERSION = commandData.Application.Application.VersionNumber;

                Utils.Utils.SetupLogger();

                UIDocument uiDocument = commandData.Application.ActiveUIDocument;

                // The throw expression turns a missing session into an exception that is handled
                // by the catch below. authData is not used after this check.
                AuthDto authData = SessionManager.Instance.GetAuth()
                ?? throw new Exception("Not authenticated. Please login first.");

                MapperConfig configMap = Utils.Utils.LoadMappingConfigFileFromFolder();

                // A duplicate (Type, Nature) pair throws here and is caught below.
                var mappingDict = configMap.MappingItems
                    .ToDictionary(i =>
                    (
                        i.FromType.Type,
                        i.FromType.Nature
                    )
           
                    );
                var mapper = new MapperService(uiDocument);
                var modelService = new ModelService();

                // Get base model
                CubsModel cubsModel = modelService.GetModel(modelId);

                // ===============================
                // CASE 1: Building model
                // ===============================
                if (cubsModel.IsBuildingModel(out CubsObject buildingCubsObject)
                    && buildingCubsObject.Proxy?.ProxyInfo?.Count > 0)
                {
                    // Get first linked model (auto alignment)
                    Guid linkedModelId = buildingCubsObject.Proxy.ProxyInfo.First().ModelId;

                    // Get linked model
                    CubsModel linkedCubsModel = modelService.GetModel(linkedModelId.ToString());

                    // The linked model is what gets mapped. The model fetched by ID is passed
                    // third, in the slot that the normal branch fills with a Transform.
                    mapper.MapCubsToRevitFamily(
                        linkedCubsModel,
                        mappingDict,
                        cubsModel,            
                        true,
                        true,
                        GenerationDiscipline.All);
                }

                // ===============================
                // CASE 2: Normal model
                // ===============================
                else
                {
                    // The cast selects the overload that takes the plugin's Transform, and null
                    // means no transform is applied by this call.
                    mapper.MapCubsToRevitFamily(
                       cubsModel,
                       mappingDict,
                       (Models.CubsModel.CubsObject.Geometry.Primitives.Transform)null,
                       true,
                       true,
                       GenerationDiscipline.All);
                }

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Unlike the JSON command, this one leaves message unset, so Revit receives no
                // error text from it.
                Logger.Error(ex);
                Utils.Utils.DisplayLogs();
                return Result.Failed;
            }
        }

    }
}
