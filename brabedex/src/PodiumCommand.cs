/*
 * Opens the main window as a modal dialog, built around a view model that wraps the active
 * UIDocument. ShowDialog blocks until the window closes, and the command then reports Succeeded
 * whatever happened inside the window. Exceptions are logged, the logs are displayed, and the
 * command returns Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using NLog;
using brabedex.Utils;
using brabedex.ViewModels;
using brabedex.Views;
using System;
using static brabedex.Utils.Utils;

namespace brabedex
{
    [Transaction(TransactionMode.Manual)]
    public class PodiumCommand : IExternalCommand
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Constants.REVIT_VERSION = commandData.Application.Application.VersionNumber;
                // The static using of Utils.Utils is what lets SetupLogger and DisplayLogs be
                // called unqualified.
                SetupLogger();
                UIDocument uidoc = commandData.Application.ActiveUIDocument;

                MainViewModel viewModel = new MainViewModel(uidoc);

                MainView wnd = new MainView(viewModel);
                wnd.ShowDialog();

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                DisplayLogs();
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }
}
