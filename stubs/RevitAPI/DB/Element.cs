// Stand-in for Revit's API (Autodesk.Revit.DB), written from the add-in's callers: the element base
// class with its parameters, element types and families.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Element : IDisposable
    {
        private List<Parameter> _builtIns = new();
        private Dictionary<Definition, Parameter> _bound = new();
        private string _name = string.Empty;

        protected Element(Document document)
        {
            Document = document;
            Id = ElementId.InvalidElementId;
        }

        public Document Document { get; }
        public ElementId Id { get; internal set; }
        public Category Category { get; internal set; }
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;

        public virtual string Name
        {
            get => _name;
            set => _name = value ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("value");
        }

        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        /// <summary>Names that Revit keeps unique among like elements (levels, views of a type, materials).</summary>
        private protected void SetUniqueName(string value, Func<Element, bool> isPeer)
        {
            if (value == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("value");
            if (Id != ElementId.InvalidElementId && Document.AllElements.Any(e => e != this && isPeer(e) && e.Name == value))
                throw new Autodesk.Revit.Exceptions.ArgumentException("Name must be unique.");
            _name = value;
        }

        public ElementId GetTypeId() => TypeId;

        public ElementId ChangeTypeId(ElementId typeId)
        {
            var type = Document.GetElement(typeId) as ElementType;
            if (type == null || (Category != null && type.Category != null && type.Category.Id != Category.Id))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not valid for this element.");
            TypeId = typeId;
            return Id;
        }

        public Parameter LookupParameter(string name)
        {
            var p = _builtIns.FirstOrDefault(b => b.Definition.Name == name);
            if (p != null) return p;
            var definition = Document.ParameterBindings.DefinitionsFor(this).FirstOrDefault(d => d.Name == name);
            return definition == null ? null : Bound(definition);
        }

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            _builtIns.FirstOrDefault(b => ((InternalDefinition)b.Definition).BuiltInParameter == parameterId);

        /// <summary>No element of the stand-in has view-dependent geometry; see the subclasses.</summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view) => null;

        public override string ToString() => $"{GetType().Name} {Id}";

        /// <summary>
        /// Does nothing, unlike Revit, where disposing an element releases the unmanaged object
        /// behind the API wrapper.
        /// </summary>
        public void Dispose() { }

        private Parameter Bound(Definition definition)
        {
            if (!_bound.TryGetValue(definition, out var p))
            {
                p = new Parameter(definition, Parameter.StorageFor(definition.GetDataType()), false);
                _bound[definition] = p;
            }
            return p;
        }

        internal Parameter AddBuiltIn(BuiltInParameter id, StorageType storage, bool isReadOnly, object value = null)
        {
            var p = new Parameter(new InternalDefinition(id, storage), storage, isReadOnly, value);
            _builtIns.Add(p);
            return p;
        }

        /// <summary>Called once the element has its id and category: adds the built-in parameters.</summary>
        internal virtual void OnAdded()
        {
            if (Category == null) return;
            AddBuiltIn(BuiltInParameter.ELEM_CATEGORY_PARAM, StorageType.ElementId, true, Category.Id);
            if (this is not ElementType && HasComments((BuiltInCategory)Category.Id.Value))
                AddBuiltIn(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, StorageType.String, false);
        }

        /// <summary>Whether the element must go when these elements are deleted.</summary>
        internal virtual bool DependsOn(ISet<ElementId> deleted) =>
            deleted.Contains(OwnerViewId) || deleted.Contains(LevelId) || deleted.Contains(TypeId);

        private static bool HasComments(BuiltInCategory c) =>
            BuiltIns.Categories.Any(x => x.Id == c && x.Type == CategoryType.Model && x.Bindable && c != BuiltInCategory.OST_Materials);

        internal static IEnumerable<BuiltInParameter> BuiltInParametersOfCategory(BuiltInCategory c)
        {
            yield return BuiltInParameter.ELEM_CATEGORY_PARAM;
            if (HasComments(c)) yield return BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS;
            if (c == BuiltInCategory.OST_Rooms || c == BuiltInCategory.OST_MEPSpaces)
            {
                yield return BuiltInParameter.ROOM_NAME;
                yield return BuiltInParameter.ROOM_NUMBER;
                yield return BuiltInParameter.ROOM_LEVEL_ID;
            }
            if (c == BuiltInCategory.OST_Rooms) yield return BuiltInParameter.ROOM_UPPER_OFFSET;
            if (c == BuiltInCategory.OST_Levels) yield return BuiltInParameter.LEVEL_ELEV;
        }

        internal void CopyParametersFrom(Element source)
        {
            // A member-wise copy shares the lists with its source, so they are made anew.
            _builtIns = new List<Parameter>();
            _bound = new Dictionary<Definition, Parameter>();
            foreach (var p in source._builtIns)
                _builtIns.Add(new Parameter(p.Definition, p.StorageType, p.IsReadOnly, p.RawValue));
        }

        /// <summary>A parameter that the element's family defines (a family type's dimensions).</summary>
        internal Parameter AddFamilyParameter(string name, StorageType storage, object value = null)
        {
            var p = new Parameter(new InternalDefinition(name, storage), storage, false, value);
            _builtIns.Add(p);
            return p;
        }

        internal Element CloneElement() => (Element)MemberwiseClone();
    }

    public class ElementType : Element
    {
        protected ElementType(Document document) : base(document) { }

        public virtual string FamilyName => string.Empty;

        public ElementType Duplicate(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is empty.");
            if (new FilteredElementCollector(Document).OfClass(GetType()).Any(e => e.Name == name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use for this element type.");
            var copy = (ElementType)CloneElement();
            copy.CopyParametersFrom(this);
            copy.Name = name;
            copy.Id = ElementId.InvalidElementId;
            return Document.AddElement(copy, addBuiltIns: false);
        }
    }

    public class Family : Element
    {
        internal Family(Document document, string name, Category familyCategory) : base(document)
        {
            Name = name;
            FamilyCategory = familyCategory;
        }

        public Category FamilyCategory { get; }

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(new FilteredElementCollector(Document).OfClass(typeof(FamilySymbol))
                .Cast<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }

    public class FamilySymbol : ElementType
    {
        internal FamilySymbol(Document document, Family family, string name, bool isActive) : base(document)
        {
            Family = family;
            Name = name;
            IsActive = isActive;
            Category = family.FamilyCategory;
        }

        public Family Family { get; }
        public bool IsActive { get; private set; }
        public override string FamilyName => Family?.Name ?? string.Empty;

        /// <summary>
        /// Only sets the flag here. Revit's Activate also makes the symbol's geometry available and
        /// changes the document, so it needs an open transaction.
        /// </summary>
        public void Activate() => IsActive = true;

        internal override bool DependsOn(ISet<ElementId> deleted) => base.DependsOn(deleted) || deleted.Contains(Family.Id);
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(Document document, FamilySymbol symbol, Level level, Location location) : base(document)
        {
            TypeId = symbol.Id;
            Category = symbol.Category;
            Name = symbol.Name;
            LevelId = level.Id;
            Location = location;
        }

        public FamilySymbol Symbol => Document.GetElement(TypeId) as FamilySymbol;
        public Location Location { get; }

        /// <summary>Structural members carry their structural material; framing also its cross-section rotation.</summary>
        internal override void OnAdded()
        {
            base.OnAdded();
            var c = Category?.BuiltInCategory;
            if (c == BuiltInCategory.OST_StructuralFraming || c == BuiltInCategory.OST_StructuralColumns || c == BuiltInCategory.OST_StructuralFoundation)
                AddBuiltIn(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, StorageType.ElementId, false, ElementId.InvalidElementId);
            if (c == BuiltInCategory.OST_StructuralFraming)
                AddBuiltIn(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE, StorageType.Double, false, 0.0);
        }
    }

    public class ParameterElement : Element
    {
        internal ParameterElement(Document document, Definition definition) : base(document)
        {
            Name = definition.Name;
        }

    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural,
        Beam,
        Brace,
        Column,
        Footing,
    }
}
