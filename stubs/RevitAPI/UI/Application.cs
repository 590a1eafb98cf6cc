// Stand-in for Revit's API (Autodesk.Revit.UI), written from the add-in's callers: the command and
// application interfaces Revit calls, and the UI objects a host hands to them. A host builds them
// over a Document.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1,
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }

        public ExternalCommandData(Document document) : this(new UIApplication(document)) { }

        public UIApplication Application { get; }
    }

    public class UIApplication : System.IDisposable
    {
        public UIApplication(UIDocument activeUIDocument)
        {
            ActiveUIDocument = activeUIDocument;
            Application = activeUIDocument.Document.Application;
        }

        public UIApplication(Document document) : this(new UIDocument(document)) { }

        public UIDocument ActiveUIDocument { get; }
        public Autodesk.Revit.ApplicationServices.Application Application { get; }

        public void Dispose() { }
    }

    public class UIDocument : System.IDisposable
    {
        public UIDocument(Document document) { Document = document; }

        public Document Document { get; }

        /// <summary>Opens the view and makes it active; not allowed while a transaction is open.</summary>
        public View ActiveView
        {
            set
            {
                if (value == null || Document.GetElement(value.Id) != value)
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The view is not in this document.");
                if (value.IsTemplate)
                    throw new Autodesk.Revit.Exceptions.ArgumentException("A view template cannot be made active.");
                if (Document.IsModifiable)
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("The active view cannot be changed while a transaction is open.");
                Document.Activate(value);
            }
        }

        public IList<UIView> GetOpenUIViews() => Document.OpenViews.Select(id => new UIView(Document, id)).ToList();

        public void Dispose() { }
    }

    public class UIView : System.IDisposable
    {
        private readonly Document _document;

        internal UIView(Document document, ElementId viewId)
        {
            _document = document;
            ViewId = viewId;
        }

        public ElementId ViewId { get; }

        /// <summary>False when the view is the last one open, which Revit does not close.</summary>
        public bool Close() => _document.CloseView(ViewId);

        public void Dispose() { }
    }
}
