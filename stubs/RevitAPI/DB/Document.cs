// Stand-in for Revit's API (Autodesk.Revit.DB), written from the add-in's callers: an in-memory
// project document that starts as Revit's default template would (levels and their plans, view
// family types, a solid fill pattern, default material and types, MEP types and systems), with its
// categories.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public class Document : IDisposable
    {
        private SortedDictionary<long, Element> _elements = new();
        private long _nextId = 1;
        private ElementId _activeViewId = ElementId.InvalidElementId;
        private readonly List<ElementId> _openViews = new();

        /// <summary>
        /// Revit gives Document no public constructor and creates documents through the
        /// application. Here a document is built directly and seeded with the template contents
        /// listed in SeedTemplate.
        /// </summary>
        public Document() : this(new Autodesk.Revit.ApplicationServices.Application()) { }

        public Document(Autodesk.Revit.ApplicationServices.Application application)
        {
            Application = application;
            Create = new Autodesk.Revit.Creation.Document(this);
            Settings = new Settings(this);
            ParameterBindings = new BindingMap(this);
            SeedTemplate();
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public Autodesk.Revit.Creation.Document Create { get; }
        public Settings Settings { get; }
        public BindingMap ParameterBindings { get; }
        /// <summary>
        /// This value is fixed at false because the stub models only project documents, whereas
        /// Revit reports true for a family document.
        /// </summary>
        public bool IsFamilyDocument => false;
        public bool IsModifiable => OpenTransaction != null;

        public View ActiveView => GetElement(_activeViewId) as View;

        public Element GetElement(ElementId id) =>
            id != null && _elements.TryGetValue(id.Value, out var e) ? e : null;

        /// <summary>Deletes the elements and those that depend on them (a level's views, a view's annotations ...).</summary>
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            if (elementIds == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("elementIds");
            foreach (var id in elementIds)
            {
                if (GetElement(id) == null)
                    throw new Autodesk.Revit.Exceptions.ArgumentException($"The element {id} is not in the document.");
            }
            var deleted = new HashSet<ElementId>(elementIds);
            bool more = true;
            while (more)
            {
                var dependents = _elements.Values.Where(e => !deleted.Contains(e.Id) && e.DependsOn(deleted)).Select(e => e.Id).ToList();
                deleted.UnionWith(dependents);
                more = dependents.Count > 0;
            }
            foreach (var id in deleted) _elements.Remove(id.Value);
            _openViews.RemoveAll(deleted.Contains);
            if (deleted.Contains(_activeViewId)) _activeViewId = _openViews.FirstOrDefault() ?? ElementId.InvalidElementId;
            return deleted.ToList();
        }

        /// <summary>Nothing to recompute in the stand-in.</summary>
        public void Regenerate() { }

        /// <summary>
        /// The stand-in cannot read family files: a family is made from the file's name, with one type of that
        /// name. A placeholder file may name, as "key=value" lines, the family's category ("category=OST_...",
        /// Generic Models otherwise) and its type's length parameters ("parameters=d,bf").
        /// </summary>
        public bool LoadFamily(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename)) return false;
            string name = Path.GetFileNameWithoutExtension(filename);
            if (new FilteredElementCollector(this).OfClass(typeof(Family)).Any(f => f.Name == name)) return false;
            var entries = File.ReadAllLines(filename).Select(l => l.Split('=', 2)).Where(kv => kv.Length == 2)
                .ToDictionary(kv => kv[0].Trim(), kv => kv[1].Trim());
            var category = entries.TryGetValue("category", out var c) && Enum.TryParse(c, out BuiltInCategory bic)
                ? bic : BuiltInCategory.OST_GenericModel;
            var family = AddElement(new Family(this, name, Settings.Categories.get_Item(category)));
            var symbol = AddElement(new FamilySymbol(this, family, name, false));
            if (entries.TryGetValue("parameters", out var parameters))
            {
                foreach (var p in parameters.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    symbol.AddFamilyParameter(p, StorageType.Double, 0.0);
            }
            return true;
        }

        public void Dispose() { }

        // ---- stand-in plumbing ----

        internal Transaction OpenTransaction { get; set; }

        internal IEnumerable<Element> AllElements => _elements.Values;

        /// <summary>Failures posted while a transaction is open; handed to its preprocessor at commit.</summary>
        internal List<FailureMessageAccessor> PendingFailures { get; } = new();

        internal T AddElement<T>(T element, bool addBuiltIns = true) where T : Element
        {
            element.Id = new ElementId(_nextId++);
            _elements.Add(element.Id.Value, element);
            if (addBuiltIns) element.OnAdded();
            return element;
        }

        internal IList<ElementId> OpenViews => _openViews;

        internal void Activate(View view)
        {
            if (!_openViews.Contains(view.Id)) _openViews.Add(view.Id);
            _activeViewId = view.Id;
        }

        internal bool CloseView(ElementId viewId)
        {
            // Revit does not close the last open view.
            if (_openViews.Count <= 1 || !_openViews.Remove(viewId)) return false;
            if (_activeViewId == viewId) _activeViewId = _openViews[0];
            return true;
        }

        internal (SortedDictionary<long, Element>, long, List<BindingMap.Entry>) Snapshot() =>
            (new SortedDictionary<long, Element>(_elements), _nextId, ParameterBindings.Snapshot());

        internal void Restore((SortedDictionary<long, Element> Elements, long NextId, List<BindingMap.Entry> Bindings) snapshot)
        {
            _elements = snapshot.Elements;
            _nextId = snapshot.NextId;
            ParameterBindings.Restore(snapshot.Bindings);
            _openViews.RemoveAll(id => GetElement(id) == null);
            if (GetElement(_activeViewId) == null) _activeViewId = _openViews.FirstOrDefault() ?? ElementId.InvalidElementId;
        }

        private void SeedTemplate()
        {
            var categories = Settings.Categories;
            var floorPlan = AddElement(new ViewFamilyType(this, "Floor Plan", ViewFamily.FloorPlan));
            AddElement(new ViewFamilyType(this, "Ceiling Plan", ViewFamily.CeilingPlan));
            AddElement(new ViewFamilyType(this, "3D View", ViewFamily.ThreeDimensional));

            var solid = FillPatternElement.Create(this, new FillPattern("<Solid fill>", FillPatternTarget.Drafting, FillPatternHostOrientation.ToView, true));
            AddElement(Material.Make(this, "Default"));
            AddElement(new TextNoteType(this, "2.5mm Arial"));
            AddElement(new FilledRegionType(this, "Solid Black") { ForegroundPatternId = solid.Id });
            AddElement(new FloorType(this, "Generic 150mm", 150 / 304.8));
            AddElement(new WallType(this, "Generic - 200mm", 200 / 304.8));
            AddElement(new PipeType(this, "Standard"));
            AddElement(new PipingSystemType(this, "Hydronic Supply", MEPSystemClassification.SupplyHydronic));
            AddElement(new PipingSystemType(this, "Hydronic Return", MEPSystemClassification.ReturnHydronic));
            AddElement(new PipingSystemType(this, "Domestic Cold Water", MEPSystemClassification.DomesticColdWater));
            AddElement(new PipingSystemType(this, "Sanitary", MEPSystemClassification.Sanitary));
            AddElement(new PipingSystemType(this, "Vent", MEPSystemClassification.Vent));
            AddElement(new DuctType(this, "Radius Elbows / Taps"));
            AddElement(new MechanicalSystemType(this, "Supply Air", MEPSystemClassification.SupplyAir));
            AddElement(new MechanicalSystemType(this, "Return Air", MEPSystemClassification.ReturnAir));
            AddElement(new MechanicalSystemType(this, "Exhaust Air", MEPSystemClassification.ExhaustAir));
            AddElement(new CableTrayType(this, "Default"));

            var roomTag = AddElement(new Family(this, "Room Tag", categories.get_Item(BuiltInCategory.OST_RoomTags)));
            AddElement(new FamilySymbol(this, roomTag, "Room Tag", true));
            var spaceTag = AddElement(new Family(this, "Space Tag", categories.get_Item(BuiltInCategory.OST_MEPSpaceTags)));
            AddElement(new FamilySymbol(this, spaceTag, "Space Tag", true));
            AddElement(new ColorFillScheme(this, "Scheme 1", categories.get_Item(BuiltInCategory.OST_Rooms).Id));

            var level1 = AddElement(new Level(this, "Level 1", 0.0));
            var level2 = AddElement(new Level(this, "Level 2", 4000.0 / 304.8));
            var plan1 = ViewPlan.Create(this, floorPlan.Id, level1.Id);
            ViewPlan.Create(this, floorPlan.Id, level2.Id);
            Activate(plan1);
        }
    }

    public class Settings : APIObject
    {
        internal Settings(Document document) { Categories = new Categories(); }

        public Categories Categories { get; }
    }

    public enum CategoryType
    {
        Invalid,
        Model,
        Annotation,
    }

    public class Category : APIObject
    {
        internal Category(BuiltInCategory id, string name, bool allowsBoundParameters)
        {
            BuiltInCategory = id;
            Id = new ElementId(id);
            Name = name;
            AllowsBoundParameters = allowsBoundParameters;
        }

        public ElementId Id { get; }
        public string Name { get; }
        public BuiltInCategory BuiltInCategory { get; }
        public bool AllowsBoundParameters { get; }

        public static Category GetCategory(Document document, BuiltInCategory categoryId) =>
            document.Settings.Categories.get_Item(categoryId);

        public static Category GetCategory(Document document, ElementId categoryId) =>
            document.Settings.Categories.Find(categoryId);

        public override string ToString() => Name;
    }

    public class Categories : APIObject, IEnumerable
    {
        private readonly List<Category> _items;

        internal Categories()
        {
            _items = BuiltIns.Categories.Select(c => new Category(c.Id, c.Name, c.Bindable)).ToList();
        }

        public Category get_Item(BuiltInCategory categoryId) => _items.FirstOrDefault(c => c.BuiltInCategory == categoryId);

        internal Category Find(ElementId id) => id == null ? null : _items.FirstOrDefault(c => c.Id == id);

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class CategorySet : APIObject, IEnumerable
    {
        private readonly List<Category> _items = new();

        public bool Contains(Category item) => _items.Any(c => c.Id == item?.Id);

        public bool Insert(Category item)
        {
            if (item == null || Contains(item)) return false;
            _items.Add(item);
            return true;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>
    /// The body is empty, unlike Revit's ElementSet, which holds elements and offers members such
    /// as Insert, Contains and Size.
    /// </summary>
    public class ElementSet : APIObject
    {
    }
}
