// Host example: does Revit's part in starting the add-in, and no more. It makes the stand-in
// UIControlledApplication, calls the add-in's ExternalApp.OnStartup, prints the ribbon panels and
// buttons made, and, given a button's name, runs that button's command over a new document as Revit
// would on a click. Where WPF does not run (Linux), the add-in stops with the WPF load error, at the
// button icon or at the command's first dialog; that error is printed.
//
//   dotnet run --project stubs/RevitHost [ButtonName]
using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var application = new UIControlledApplication();
            bool started = false;
            try
            {
                Result startup = new brabedex.ExternalApp().OnStartup(application);
                Console.WriteLine($"OnStartup: {startup}");
                started = startup == Result.Succeeded;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"OnStartup stopped: {Describe(ex)}");
            }

            PrintRibbon(application);
            if (args.Length == 0) return started ? 0 : 1;

            PushButton button = application.GetRibbonTabNames()
                .SelectMany(application.GetRibbonPanels)
                .SelectMany(p => p.GetItems())
                .OfType<PushButton>()
                .FirstOrDefault(b => b.Name == args[0]);
            if (button == null)
            {
                Console.WriteLine($"No button named '{args[0]}' was made.");
                return 2;
            }

            try
            {
                // Revit loads the command class by name from the assembly the button names.
                Type commandType = Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, throwOnError: true);
                var command = (IExternalCommand)Activator.CreateInstance(commandType);
                var commandData = new ExternalCommandData(new Document());
                string message = string.Empty;
                Result result = command.Execute(commandData, ref message, new ElementSet());
                Console.WriteLine($"{button.Name} ({button.ClassName}): {result}");
                if (!string.IsNullOrEmpty(message)) Console.WriteLine($"Message: {message}");
                return result == Result.Succeeded ? 0 : 1;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{button.Name} ({button.ClassName}) stopped: {Describe(ex)}");
                return 1;
            }
        }

        private static void PrintRibbon(UIControlledApplication application)
        {
            foreach (string tab in application.GetRibbonTabNames())
            {
                foreach (var panel in application.GetRibbonPanels(tab))
                {
                    Console.WriteLine($"Panel '{panel.Name}' (tab '{tab}')");
                    foreach (var item in panel.GetItems())
                    {
                        if (item is PushButton push)
                            Console.WriteLine($"  Button '{push.Name}': \"{push.ItemText}\" -> {push.ClassName}");
                        else
                            Console.WriteLine($"  Item '{item.Name}'");
                    }
                }
            }
        }

        /// <summary>The innermost cause, with its type, e.g. the missing WPF assembly.</summary>
        private static string Describe(Exception ex)
        {
            while ((ex is TargetInvocationException || ex is TypeInitializationException) && ex.InnerException != null)
                ex = ex.InnerException;
            return $"{ex.GetType().FullName}: {ex.Message}";
        }
    }
}
