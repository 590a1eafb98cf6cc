/*
 * Registers the add-in with Revit. On startup it keeps references to itself and to the controlled
 * application, then builds two ribbon panels. The first panel holds one large button that launches
 * PodiumCommand. The second holds two stacked buttons for LoadByModelIdCommand and
 * LoadByJsonCommand. Each button is defined by this assembly's file location plus a command
 * class's full type name, which is how Revit finds the command to run when the button is clicked.
 * The large icon is read from an embedded resource. Shutdown does no work and reports success.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using brabedex.Utils;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace brabedex
{
    [Transaction(TransactionMode.Manual)]
    public class ExternalApp : IExternalApplication
    {
        //field that will store the object from _this external application
        public static ExternalApp _thisExternalApp;
        //field that will store the UIControlledApplication from OnStartup
        public UIControlledApplication _uiConApp;
        /// <summary>
        /// ConnectButton is assigned in OnStartup from the result of AddItem, cast with as.
        /// </summary>
        public static PushButton ConnectButton;
        public static PushButton LoadByIdButton;
        public static PushButton LoadByJsonButton;
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }




        public Result OnStartup(UIControlledApplication application)
        {
            // The controlled application is kept here because CreateRibbonTab uses it later to
            // create tabs.
            _uiConApp = application;

            _thisExternalApp = this;

            string panelName1 = "Podium";

            Autodesk.Revit.UI.RibbonPanel panel1 = application.CreateRibbonPanel(panelName1);
            // The first two arguments are the button's internal name and its caption. The last two
            // are the DLL path and the command's full type name.
            PushButtonData button1 = new PushButtonData("Button1", "Load Podium", Assembly.Location, typeof(PodiumCommand).FullName);
            button1.ToolTip = "Connect to Podium";
            button1.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, "mailto:support@helpdesk.example"));
            ConnectButton = panel1.AddItem(button1) as PushButton;


            // GetImage returns null when no embedded resource name ends with this text, and that
            // null is assigned as is.
            ConnectButton.LargeImage = GetImage(Assembly, "podium-32.png");



            string panelName2 = "Podium Dev";
            Autodesk.Revit.UI.RibbonPanel panel2 = application.CreateRibbonPanel(panelName2);
            PushButtonData button2 = new PushButtonData("Button2", "Load Model Id", Assembly.Location, typeof(LoadByModelIdCommand).FullName);
            PushButtonData button3 = new PushButtonData("Button3", "Load Model Json", Assembly.Location, typeof(LoadByJsonCommand).FullName);
            // The two button definitions are placed stacked in a single column of the panel
            // instead of side by side.
            panel2.AddStackedItems(button2, button3);

            return Result.Succeeded;
        }

        /// <summary>
        /// The method searches the existing ribbon for a tab whose Name or Title equals tabName and
        /// creates one only if none is found. This matters because the Revit API throws when asked
        /// to create a tab that already exists.
        /// </summary>
        private void CreateRibbonTab(string tabName)
        {
            var ribbonTab = ComponentManager.Ribbon.Tabs.FirstOrDefault(x => x.Name == tabName || x.Title == tabName);

            if (ribbonTab == null) _uiConApp.CreateRibbonTab(tabName);
        }
        /// <summary>
        /// This field initializer runs during construction, before OnStartup, so Assembly is
        /// already set when the button definitions read Assembly.Location.
        /// </summary>
        private Assembly Assembly = Assembly.GetExecutingAssembly();
        /// <summary>
        /// CacheOption OnLoad makes the decoder read the whole stream during EndInit. That lets the
        /// using block dispose the stream immediately afterwards. Freeze then makes the image
        /// read-only, so it can be shared across threads.
        /// </summary>
        private BitmapImage MybitmapImage(Assembly ExecutingAssembly, string _resourceName)
        {
            BitmapImage _bmi = null;

            using (System.IO.Stream _mystream
                = ExecutingAssembly.GetManifestResourceStream(_resourceName))
            {
                _bmi = new BitmapImage();
                _bmi.BeginInit();
                _bmi.StreamSource = _mystream;
                _bmi.CacheOption = BitmapCacheOption.OnLoad;
                _bmi.EndInit();
            }
            if (_bmi != null) _bmi.Freeze();
            return _bmi;
        }

        /// <summary>
        /// Manifest resource names carry a namespace prefix, such as "brabedex.podium-32.png", so
        /// names are matched by a case-insensitive suffix. The first match wins, and null is
        /// returned if none matches.
        /// </summary>
        private BitmapImage GetImage(Assembly ExecutingAssembly, string ImageName)
        {
            // A null assembly falls back to the executing one.
            if (ExecutingAssembly == null)
                ExecutingAssembly = Assembly.GetExecutingAssembly();
            string[] resourceNames = ExecutingAssembly.GetManifestResourceNames();

            string fqImageName = null;
            foreach (string fqname in resourceNames)
            {
                // Both sides are lowercased and only the ending is compared. A short name such as
                // "32.png" would therefore also match a longer resource name ending in that text.
                if (fqname.ToLower().EndsWith(ImageName.ToLower()))
                {
                    fqImageName = fqname;
                    break;
                }
            }
            if (fqImageName == null)
                return null;

            return MybitmapImage(ExecutingAssembly, fqImageName);
        }
    }
}
