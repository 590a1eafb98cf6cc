// Stand-in for Revit's API (Autodesk.Revit.DB), written from the add-in's callers: the element
// classes the add-in creates or looks up (DirectShape, Level, Floor, Material, fill patterns,
// filled regions, text notes, model curves).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class DirectShape : Element
    {
        private List<GeometryObject> _shape = new();

        private DirectShape(Document document, Category category) : base(document)
        {
            Category = category;
        }

        public static bool IsValidCategoryId(ElementId categoryId, Document document)
        {
            var category = document.Settings.Categories.Find(categoryId);
            return category != null && BuiltIns.Categories.Any(c => c.Id == category.BuiltInCategory && c.DirectShape);
        }

        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            if (!IsValidCategoryId(categoryId, document))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The category is not valid for a DirectShape.");
            return document.AddElement(new DirectShape(document, document.Settings.Categories.Find(categoryId)));
        }

        public void SetShape(IList<GeometryObject> shape)
        {
            if (shape == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("shape");
            // Any list of geometry is taken as it is. Revit throws an ArgumentException for shapes
            // that DirectShape.IsValidShape rejects.
            _shape = shape.ToList();
        }

        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            var points = new List<XYZ>();
            foreach (var g in _shape)
            {
                if (g is Solid s && s.GetBoundingBox() is BoundingBoxXYZ b) { points.Add(b.Min); points.Add(b.Max); }
                else if (g is Mesh m) points.AddRange(m.Vertices);
                else if (g is Curve c) { points.Add(c.GetEndPoint(0)); points.Add(c.GetEndPoint(1)); }
            }
            if (points.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)),
            };
        }
    }

    public class Level : Element
    {
        private readonly double _initialElevation;

        internal Level(Document document, string name, double elevation) : base(document)
        {
            Name = name;
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Levels);
            _initialElevation = elevation;
        }

        /// <summary>
        /// Read-only in this stub, unlike Revit's Level.Elevation, which can also be set.
        /// </summary>
        public double Elevation
        {
            get => get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();
        }

        public override string Name
        {
            get => base.Name;
            set => SetUniqueName(value, e => e is Level);
        }

        /// <summary>Makes a level named after the next free "Level n", as Revit does.</summary>
        public static Level Create(Document document, double elevation)
        {
            var names = new HashSet<string>(new FilteredElementCollector(document).OfClass(typeof(Level)).Select(l => l.Name));
            int n = 1;
            while (names.Contains("Level " + n)) n++;
            return document.AddElement(new Level(document, "Level " + n, elevation));
        }

        internal override void OnAdded()
        {
            base.OnAdded();
            AddBuiltIn(BuiltInParameter.LEVEL_ELEV, StorageType.Double, false, _initialElevation);
        }
    }

    public class SketchPlane : Element
    {
        private SketchPlane(Document document, Level level) : base(document)
        {
            LevelId = level.Id;
            Name = level.Name;
        }

        public static SketchPlane Create(Document document, ElementId levelId)
        {
            if (document.GetElement(levelId) is not Level level)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a level.");
            return document.AddElement(new SketchPlane(document, level));
        }
    }

    public class FloorType : HostObjAttributes
    {
        internal FloorType(Document document, string name, double thickness) : base(document, BuiltInCategory.OST_Floors, name, thickness) { }

        public override string FamilyName => "Floor";
    }

    public class Floor : Element
    {
        private Floor(Document document, ElementId floorTypeId, ElementId levelId) : base(document)
        {
            TypeId = floorTypeId;
            LevelId = levelId;
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Floors);
            Name = document.GetElement(floorTypeId).Name;
        }

        public FloorType FloorType => Document.GetElement(TypeId) as FloorType;

        /// <summary>The floor's top lies at its level plus this offset; its layers go down from there.</summary>
        internal override void OnAdded()
        {
            base.OnAdded();
            AddBuiltIn(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, StorageType.Double, false, 0.0);
        }

        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId)
        {
            // The loops are only checked for being closed with at least three curves, and they are
            // not kept. Revit also rejects loops that fail its horizontal-boundary validation, and
            // it builds the floor's sketch from them.
            if (profile == null || profile.Count == 0 || profile.Any(l => l == null || l.IsOpen() || l.NumberOfCurves() < 3))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The input curve loops cannot compose a valid boundary.");
            if (document.GetElement(floorTypeId) is not Autodesk.Revit.DB.FloorType)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a floor type.");
            if (document.GetElement(levelId) is not Level)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a level.");
            return document.AddElement(new Floor(document, floorTypeId, levelId));
        }
    }

    public class Material : Element
    {
        private Material(Document document, string name) : base(document)
        {
            Name = name;
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Materials);
        }

        public override string Name
        {
            get => base.Name;
            set => SetUniqueName(value, e => e is Material);
        }

        public Color Color { get; set; } = new Color(127, 127, 127);
        public int Transparency { get; set; }
        public ElementId CutForegroundPatternId { get; set; } = ElementId.InvalidElementId;
        public Color CutForegroundPatternColor { get; set; } = new Color(0, 0, 0);

        public static ElementId Create(Document document, string name)
        {
            if (string.IsNullOrEmpty(name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is empty.");
            if (new FilteredElementCollector(document).OfClass(typeof(Material)).Any(m => m.Name == name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            return document.AddElement(new Material(document, name)).Id;
        }

        internal static Material Make(Document document, string name) => new Material(document, name);
    }

    public class ColorFillScheme : Element
    {
        internal ColorFillScheme(Document document, string name, ElementId categoryId) : base(document)
        {
            Name = name;
            CategoryId = categoryId;
        }

        public ElementId CategoryId { get; }
    }

    public enum FillPatternTarget
    {
        Drafting,
    }

    public enum FillPatternHostOrientation
    {
        ToView,
    }

    public class FillPattern : IDisposable
    {
        public FillPattern(string name, FillPatternTarget target, FillPatternHostOrientation hostOrientation, bool isSolidFill)
        {
            Name = name;
            Target = target;
            HostOrientation = hostOrientation;
            IsSolidFill = isSolidFill;
        }

        public string Name { get; }
        public FillPatternTarget Target { get; }
        public FillPatternHostOrientation HostOrientation { get; }
        public bool IsSolidFill { get; }

        public void Dispose() { }
    }

    public class FillPatternElement : Element
    {
        private readonly FillPattern _pattern;

        private FillPatternElement(Document document, FillPattern pattern) : base(document)
        {
            _pattern = pattern;
            Name = pattern.Name;
        }

        public FillPattern GetFillPattern() => _pattern;

        public static FillPatternElement Create(Document document, FillPattern fillPattern) =>
            document.AddElement(new FillPatternElement(document, fillPattern));
    }

    public class FilledRegionType : ElementType
    {
        internal FilledRegionType(Document document, string name) : base(document)
        {
            Name = name;
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_DetailComponents);
        }

        public override string FamilyName => "Filled region";
        public ElementId ForegroundPatternId { get; set; } = ElementId.InvalidElementId;
        public ElementId BackgroundPatternId { get; set; } = ElementId.InvalidElementId;
        public bool IsMasking { get; set; }
    }

    public class FilledRegion : Element
    {
        private FilledRegion(Document document, ElementId typeId, ElementId viewId) : base(document)
        {
            TypeId = typeId;
            OwnerViewId = viewId;
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_DetailComponents);
            Name = document.GetElement(typeId).Name;
        }

        public static FilledRegion Create(Document document, ElementId typeId, ElementId viewId, IList<CurveLoop> boundaries)
        {
            if (document.GetElement(typeId) is not FilledRegionType)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a filled region type.");
            if (document.GetElement(viewId) is not View view || view is View3D)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The view cannot hold a filled region.");
            // The boundaries are only checked for being closed, and they are not kept on the
            // region, unlike in Revit, where they form the region's sketch.
            if (boundaries == null || boundaries.Count == 0 || boundaries.Any(l => l == null || l.IsOpen()))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The boundaries are not closed loops.");
            return document.AddElement(new FilledRegion(document, typeId, viewId));
        }
    }

    public class TextNoteType : ElementType
    {
        internal TextNoteType(Document document, string name) : base(document)
        {
            Name = name;
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_TextNotes);
        }

        public override string FamilyName => "Text";
    }

    public enum HorizontalTextAlignment
    {
        Left,
        Center,
    }

    public class TextNoteOptions : IDisposable
    {
        public TextNoteOptions(ElementId typeId) { TypeId = typeId; }

        public ElementId TypeId { get; }
        public HorizontalTextAlignment HorizontalAlignment { get; set; } = HorizontalTextAlignment.Left;

        public void Dispose() { }
    }

    public class TextNote : Element
    {
        private TextNote(Document document, ElementId viewId, TextNoteOptions options) : base(document)
        {
            OwnerViewId = viewId;
            TypeId = options.TypeId;
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_TextNotes);
        }

        /// <summary>
        /// The position, the text and the options' HorizontalAlignment are dropped. Revit's
        /// TextNote keeps them as its Coord, Text and HorizontalAlignment.
        /// </summary>
        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, TextNoteOptions options)
        {
            if (document.GetElement(viewId) is not View)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a view.");
            if (options == null || document.GetElement(options.TypeId) is not TextNoteType)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The options do not name a text note type.");
            if (string.IsNullOrEmpty(text))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The text is empty.");
            return document.AddElement(new TextNote(document, viewId, options));
        }
    }

    public class ModelCurve : Element
    {
        internal ModelCurve(Document document, Curve curve, SketchPlane sketchPlane, BuiltInCategory category) : base(document)
        {
            GeometryCurve = curve;
            SketchPlane = sketchPlane;
            LevelId = sketchPlane.LevelId;
            Category = document.Settings.Categories.get_Item(category);
        }

        public Curve GeometryCurve { get; }
        public SketchPlane SketchPlane { get; }

        internal override bool DependsOn(ISet<ElementId> deleted) => base.DependsOn(deleted) || deleted.Contains(SketchPlane.Id);
    }

    public class ModelCurveArray : APIObject
    {
        /// <summary>
        /// Only Append is offered. Unlike Revit's ModelCurveArray, the curves cannot be counted,
        /// indexed or iterated.
        /// </summary>
        private readonly List<ModelCurve> _items = new();

        public void Append(ModelCurve curve) => _items.Add(curve);
    }
}
