// Stand-in for Revit's API (Autodesk.Revit.DB), written from the add-in's callers: parameters with
// their storage types, the read-only rule, and the utility classes that list them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId,
    }

    public class Parameter : IDisposable
    {
        private object _value;

        internal Parameter(Definition definition, StorageType storageType, bool isReadOnly, object value = null)
        {
            Definition = definition;
            StorageType = storageType;
            IsReadOnly = isReadOnly;
            _value = value;
        }

        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; }

        public bool Set(string value) => Store(StorageType.String, value);
        public bool Set(double value) => Store(StorageType.Double, value);
        public bool Set(int value) => Store(StorageType.Integer, value);
        public bool Set(ElementId value) => Store(StorageType.ElementId, value);

        private bool Store(StorageType type, object value)
        {
            if (IsReadOnly)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is read-only.");
            // A value of another storage type is refused, as Revit does, by returning false.
            if (type != StorageType) return false;
            _value = value;
            return true;
        }

        internal object RawValue => _value;

        public string AsString() => StorageType == StorageType.String ? (string)_value : null;
        public double AsDouble() => StorageType == StorageType.Double && _value != null ? (double)_value : 0.0;
        public ElementId AsElementId() => StorageType == StorageType.ElementId ? (ElementId)_value ?? ElementId.InvalidElementId : ElementId.InvalidElementId;

        public void Dispose() { }

        internal static StorageType StorageFor(ForgeTypeId dataType)
        {
            string id = dataType?.TypeId ?? string.Empty;
            if (id.StartsWith("autodesk.spec:spec.string", StringComparison.Ordinal)) return StorageType.String;
            if (id.StartsWith("autodesk.spec:spec.int", StringComparison.Ordinal) || id.StartsWith("autodesk.spec:spec.bool", StringComparison.Ordinal)) return StorageType.Integer;
            return StorageType.Double;
        }
    }

    public abstract class Definition : APIObject
    {
        protected Definition(string name, ForgeTypeId dataType)
        {
            Name = name;
            DataType = dataType;
        }

        public string Name { get; }
        private ForgeTypeId DataType { get; }
        public ForgeTypeId GetDataType() => DataType;

        /// <summary>The ParameterElement made for this definition when it was bound in a document.</summary>
        internal ElementId ParameterElementId { get; set; }
    }

    /// <summary>The definition of a built-in parameter.</summary>
    public class InternalDefinition : Definition
    {
        internal InternalDefinition(BuiltInParameter parameter, StorageType storage)
            : base(BuiltIns.Label(parameter), storage == StorageType.String ? SpecTypeId.String.Text : SpecTypeId.Number)
        {
            BuiltInParameter = parameter;
        }

        /// <summary>A family's own parameter: no built-in id.</summary>
        internal InternalDefinition(string name, StorageType storage)
            : base(name, storage == StorageType.String ? SpecTypeId.String.Text : SpecTypeId.Number)
        {
            BuiltInParameter = BuiltInParameter.INVALID;
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ForgeTypeId dataType, Guid guid, bool visible, string description, bool userModifiable)
            : base(name, dataType)
        {
            GUID = guid;
            Visible = visible;
            Description = description;
            UserModifiable = userModifiable;
        }

        public Guid GUID { get; }
        public bool Visible { get; }
        public string Description { get; }
        public bool UserModifiable { get; }
    }

    public class ExternalDefinitionCreationOptions : IDisposable
    {
        private ForgeTypeId _dataType;

        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType)
        {
            Name = name;
            _dataType = dataType;
        }

        public string Name { get; }
        public Guid? GUID { get; }
        public bool Visible { get; } = true;
        public string Description { get; } = string.Empty;
        public bool UserModifiable { get; } = true;

        public ForgeTypeId GetDataType() => _dataType;

        public void Dispose() { }
    }

    /// <summary>
    /// A shared parameter file, read from and written back to the file that
    /// Application.SharedParametersFilename names (tab-separated GROUP and PARAM lines).
    /// </summary>
    public class DefinitionFile : APIObject
    {
        internal DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
            var groupsById = new Dictionary<string, DefinitionGroup>();
            foreach (var line in System.IO.File.ReadAllLines(filename))
            {
                var f = line.Split('\t');
                if (f[0] == "GROUP" && f.Length >= 3)
                {
                    groupsById[f[1]] = Groups.Add(f[2]);
                }
                else if (f[0] == "PARAM" && f.Length >= 6 && groupsById.TryGetValue(f[5], out var group) && Guid.TryParse(f[1], out var guid))
                {
                    bool visible = f.Length <= 6 || f[6] != "0";
                    string description = f.Length > 7 ? f[7] : string.Empty;
                    bool modifiable = f.Length <= 8 || f[8] != "0";
                    group.Definitions.Add(new ExternalDefinition(f[2], new ForgeTypeId(f[3]), guid, visible, description, modifiable));
                }
            }
        }

        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        internal void Save()
        {
            var lines = new List<string>
            {
                "# This is a Revit shared parameter file.",
                "# Do not edit manually.",
                "*META\tVERSION\tMINVERSION",
                "META\t2\t1",
                "*GROUP\tID\tNAME",
            };
            var groups = Groups.Cast<DefinitionGroup>().ToList();
            for (int i = 0; i < groups.Count; i++) lines.Add($"GROUP\t{i + 1}\t{groups[i].Name}");
            lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
            for (int i = 0; i < groups.Count; i++)
            {
                foreach (ExternalDefinition d in groups[i].Definitions)
                {
                    lines.Add($"PARAM\t{d.GUID}\t{d.Name}\t{d.GetDataType()?.TypeId}\t\t{i + 1}\t{(d.Visible ? 1 : 0)}\t{d.Description}\t{(d.UserModifiable ? 1 : 0)}");
                }
            }
            System.IO.File.WriteAllLines(Filename, lines);
        }
    }

    public class DefinitionGroups : APIObject, IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile _file;
        private readonly List<DefinitionGroup> _groups = new();

        internal DefinitionGroups(DefinitionFile file) { _file = file; }

        public DefinitionGroup get_Item(string name) => _groups.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The group name is empty.");
            if (get_Item(name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("A group with this name already exists.");
            var group = Add(name);
            _file.Save();
            return group;
        }

        internal DefinitionGroup Add(string name)
        {
            var group = new DefinitionGroup(_file, name);
            _groups.Add(group);
            return group;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => _groups.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup : APIObject
    {
        internal DefinitionGroup(DefinitionFile file, string name)
        {
            Name = name;
            Definitions = new Definitions(file);
        }

        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : APIObject, IEnumerable<Definition>
    {
        private readonly DefinitionFile _file;
        private readonly List<Definition> _items = new();

        internal Definitions(DefinitionFile file)
        {
            _file = file;
        }

        public Definition get_Item(string name) => _items.FirstOrDefault(d => d.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (options == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("options");
            if (string.IsNullOrEmpty(options.Name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The parameter name is empty.");
            if (_file.Groups.Any(g => g.Definitions.get_Item(options.Name) != null))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A parameter with this name already exists in the file.");
            var definition = new ExternalDefinition(options.Name, options.GetDataType(), options.GUID ?? Guid.NewGuid(),
                options.Visible, options.Description, options.UserModifiable);
            _items.Add(definition);
            _file.Save();
            return definition;
        }

        internal void Add(Definition definition) => _items.Add(definition);

        public IEnumerator<Definition> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Binding : APIObject
    {
    }

    public class ElementBinding : Binding
    {
        internal ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }

        public CategorySet Categories { get; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>
    /// The project-parameter bindings of a document. Once a definition is bound, every element of
    /// the bound categories (instances for an InstanceBinding, types for a TypeBinding) has that
    /// parameter.
    /// </summary>
    public class BindingMap : APIObject
    {
        private readonly Document _document;
        private readonly List<Entry> _entries = new();

        internal sealed class Entry
        {
            public Definition Definition;
            public ElementBinding Binding;
            public ForgeTypeId Group;
            public HashSet<ElementId> CategoryIds;
        }

        internal BindingMap(Document document) { _document = document; }

        public bool Contains(Definition definition) => _entries.Any(e => e.Definition == definition);

        public bool Insert(Definition definition, Binding binding, ForgeTypeId groupTypeId)
        {
            if (definition == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("definition");
            if (binding is not ElementBinding elementBinding) throw new Autodesk.Revit.Exceptions.ArgumentNullException("binding");
            if (Contains(definition)) return false;
            var categoryIds = new HashSet<ElementId>(elementBinding.Categories.Cast<Category>().Select(c => c.Id));
            if (categoryIds.Count == 0) return false;
            // A parameter of the same name already given to these categories the same way is not
            // added twice.
            if (_entries.Any(e => e.Definition.Name == definition.Name && e.Binding.GetType() == binding.GetType() && categoryIds.IsSubsetOf(e.CategoryIds)))
                return false;

            var parameterElement = _document.AddElement(new ParameterElement(_document, definition));
            definition.ParameterElementId = parameterElement.Id;
            _entries.Add(new Entry { Definition = definition, Binding = elementBinding, Group = groupTypeId, CategoryIds = categoryIds });
            return true;
        }

        /// <summary>The bound definitions that give the element a parameter, first binding first.</summary>
        internal IEnumerable<Definition> DefinitionsFor(Element element)
        {
            if (element.Category == null) yield break;
            bool isType = element is ElementType;
            foreach (var e in _entries)
            {
                if (isType != e.Binding is TypeBinding) continue;
                if (e.CategoryIds.Contains(element.Category.Id)) yield return e.Definition;
            }
        }

        internal IEnumerable<Definition> DefinitionsForCategories(ICollection<ElementId> categoryIds) =>
            _entries.Where(e => categoryIds.All(e.CategoryIds.Contains)).Select(e => e.Definition);

        internal List<Entry> Snapshot() => new(_entries);

        internal void Restore(List<Entry> entries)
        {
            _entries.Clear();
            _entries.AddRange(entries);
        }
    }

    public static class ParameterUtils
    {
        public static IList<ForgeTypeId> GetAllBuiltInGroups() =>
            typeof(GroupTypeId).GetProperties().Where(p => p.PropertyType == typeof(ForgeTypeId))
                .Select(p => (ForgeTypeId)p.GetValue(null)).ToList();

        public static IList<ForgeTypeId> GetAllBuiltInParameters() =>
            Enum.GetValues(typeof(BuiltInParameter)).Cast<BuiltInParameter>()
                .Where(p => p != BuiltInParameter.INVALID)
                .Select(p => new ForgeTypeId("autodesk.revit.parameter:" + p)).ToList();
    }

    public static class ParameterFilterUtilities
    {
        public static ICollection<ElementId> GetAllFilterableCategories() =>
            BuiltIns.Categories.Where(c => c.Bindable).Select(c => new ElementId(c.Id)).ToList();

        /// <summary>The parameters that elements of all the given categories have: built-in and bound.</summary>
        public static ICollection<ElementId> GetFilterableParametersInCommon(Document document, ICollection<ElementId> categories)
        {
            var result = new List<ElementId>();
            if (categories == null || categories.Count == 0) return result;
            IEnumerable<BuiltInParameter> common = null;
            foreach (var categoryId in categories)
            {
                var builtIns = Element.BuiltInParametersOfCategory((BuiltInCategory)categoryId.Value);
                common = common == null ? builtIns : common.Intersect(builtIns);
            }
            result.AddRange(common.Select(p => new ElementId(p)));
            result.AddRange(document.ParameterBindings.DefinitionsForCategories(categories).Select(d => d.ParameterElementId));
            return result;
        }
    }

    public static class LabelUtils
    {
        public static string GetLabelFor(BuiltInParameter parameter) => BuiltIns.Label(parameter);
    }
}
