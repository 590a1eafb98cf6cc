// Stand-in for Revit's API (Autodesk.Revit.ApplicationServices), written from the add-in's callers:
// the running Revit application (version, factory, shared parameter file).
using System.IO;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application : System.IDisposable
    {
        public Application() { Create = new Autodesk.Revit.Creation.Application(); }

        public string VersionNumber => "2025";
        public Autodesk.Revit.Creation.Application Create { get; }

        public string SharedParametersFilename { get; set; } = string.Empty;

        /// <summary>The file SharedParametersFilename names, or null when it names none.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
            return new DefinitionFile(SharedParametersFilename);
        }

        public void Dispose() { }
    }
}
