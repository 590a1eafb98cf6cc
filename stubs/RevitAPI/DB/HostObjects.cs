// Stand-in for Revit's API (Autodesk.Revit.DB), written from the add-in's callers: walls, the
// layered (compound) structure of wall and floor types, and where an element is placed.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class Location : APIObject
    {
    }

    public class LocationPoint : Location
    {
        /// <summary>
        /// Carries no point, unlike Revit's LocationPoint, which exposes Point and Rotation.
        /// </summary>
        internal LocationPoint() { }
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }

        public Curve Curve { get; }
    }

    public enum MaterialFunctionAssignment
    {
        None,
        Structure,
    }

    public class CompoundStructureLayer : APIObject
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            MaterialId = materialId;
        }

        public double Width { get; }
        public MaterialFunctionAssignment Function { get; }
        public ElementId MaterialId { get; }
    }

    public class CompoundStructure : APIObject
    {
        private readonly List<CompoundStructureLayer> _layers;

        private CompoundStructure(IEnumerable<CompoundStructureLayer> layers) { _layers = layers.ToList(); }

        public int LayerCount => _layers.Count;

        public static CompoundStructure CreateSingleLayerCompoundStructure(MaterialFunctionAssignment layerFunction, double width, ElementId materialId)
        {
            if (width <= 0) throw new Autodesk.Revit.Exceptions.ArgumentException("The width must be positive.");
            return new CompoundStructure(new[] { new CompoundStructureLayer(width, layerFunction, materialId) });
        }

        public double GetWidth() => _layers.Sum(l => l.Width);

        public IList<CompoundStructureLayer> GetLayers() =>
            _layers.Select(l => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId)).ToList();

        public ElementId GetMaterialId(int layerIdx) => _layers[layerIdx].MaterialId;

        internal CompoundStructure Copy() => new CompoundStructure(GetLayers());
    }

    /// <summary>A wall, floor or roof type: its layers (a copy is handed out; set one back to change them).</summary>
    public class HostObjAttributes : ElementType
    {
        private CompoundStructure _structure;

        internal HostObjAttributes(Document document, BuiltInCategory category, string name, double width) : base(document)
        {
            Name = name;
            Category = document.Settings.Categories.get_Item(category);
            _structure = CompoundStructure.CreateSingleLayerCompoundStructure(MaterialFunctionAssignment.Structure, width, ElementId.InvalidElementId);
        }

        public CompoundStructure GetCompoundStructure() => _structure.Copy();

        public void SetCompoundStructure(CompoundStructure structure)
        {
            if (structure == null || structure.LayerCount == 0)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The compound structure is not valid for this type.");
            _structure = structure.Copy();
        }
    }

    public enum WallKind
    {
        Basic,
    }

    public class WallType : HostObjAttributes
    {
        internal WallType(Document document, string name, double width) : base(document, BuiltInCategory.OST_Walls, name, width) { }

        /// <summary>
        /// Always Basic in this stub. Revit's WallType.Kind can also be Curtain or Stacked.
        /// </summary>
        public WallKind Kind => WallKind.Basic;
        public double Width => GetCompoundStructure().GetWidth();
        public override string FamilyName => "Basic Wall";
    }

    public class Wall : Element
    {
        private readonly double _height;
        private readonly double _offset;

        private Wall(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool structural) : base(document)
        {
            Location = new LocationCurve(curve);
            TypeId = wallTypeId;
            LevelId = levelId;
            Structural = structural;
            Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Walls);
            Name = document.GetElement(wallTypeId).Name;
            _height = height;
            _offset = offset;
        }

        public Location Location { get; }
        public WallType WallType => Document.GetElement(TypeId) as WallType;
        public double Width => WallType.Width;

        /// <summary>Stand-in only: whether it was made as a structural wall.</summary>
        public bool Structural { get; }

        /// <summary>The curve must be a bound, horizontal line or arc longer than Revit's short-curve tolerance.</summary>
        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            if (curve == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("curve");
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            if (curve.Length < GeometryTolerance.ShortCurve || System.Math.Abs(a.Z - b.Z) > GeometryTolerance.Vertex)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The curve argument is not valid for wall creation.");
            if (document.GetElement(wallTypeId) is not Autodesk.Revit.DB.WallType)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a wall type.");
            if (document.GetElement(levelId) is not Level)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a level.");
            if (height <= 0)
                throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("height");
            // The flip argument is ignored here. Revit flips the new wall's orientation when it is
            // true.
            return document.AddElement(new Wall(document, curve, wallTypeId, levelId, height, offset, structural));
        }

        internal override void OnAdded()
        {
            base.OnAdded();
            AddBuiltIn(BuiltInParameter.WALL_BASE_OFFSET, StorageType.Double, false, _offset);
            AddBuiltIn(BuiltInParameter.WALL_USER_HEIGHT_PARAM, StorageType.Double, false, _height);
        }
    }
}
