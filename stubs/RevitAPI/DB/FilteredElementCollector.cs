// Stand-in for Revit's API (Autodesk.Revit.DB), written from the add-in's callers: a collector over
// the document's elements in id order. Each filter narrows the same collector and returns it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document _document;
        private readonly List<Func<Element, bool>> _filters = new();

        public FilteredElementCollector(Document document)
        {
            _document = document ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
        }

        /// <summary>Elements of that class or a subclass of it.</summary>
        public FilteredElementCollector OfClass(Type type)
        {
            if (type == null || !typeof(Element).IsAssignableFrom(type))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not an element class.");
            _filters.Add(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            var id = new ElementId(category);
            _filters.Add(e => e.Category != null && e.Category.Id == id);
            return this;
        }

        public IList<Element> ToElements() => this.ToList();

        public Element FirstElement() => this.FirstOrDefault();

        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;

        public IEnumerator<Element> GetEnumerator() =>
            _document.AllElements.Where(e => _filters.All(f => f(e))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose() { }
    }
}
