// Stand-in for Revit's API (Autodesk.Revit.DB, .Plumbing, .Mechanical, .Electrical), written from the
// add-in's callers: MEP curves (pipes, ducts, cable trays) drawn between two points on a level, their
// types, and the system types that pipes and ducts belong to.
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public class MEPCurveType : ElementType
    {
        internal MEPCurveType(Document document, BuiltInCategory category, string name, string familyName) : base(document)
        {
            Name = name;
            Category = document.Settings.Categories.get_Item(category);
            FamilyName = familyName;
        }

        public override string FamilyName { get; }
    }

    public class MEPSystemType : ElementType
    {
        internal MEPSystemType(Document document, BuiltInCategory category, string name, MEPSystemClassification classification) : base(document)
        {
            Name = name;
            Category = document.Settings.Categories.get_Item(category);
            SystemClassification = classification;
        }

        public MEPSystemClassification SystemClassification { get; }
    }

    /// <summary>A straight MEP run; its size parameters are its own built-ins.</summary>
    public class MEPCurve : Element
    {
        private protected MEPCurve(Document document, BuiltInCategory category, ElementId typeId, ElementId levelId, XYZ start, XYZ end) : base(document)
        {
            TypeId = typeId;
            LevelId = levelId;
            Location = new LocationCurve(Line.CreateBound(start, end));
            Category = document.Settings.Categories.get_Item(category);
            Name = document.GetElement(typeId).Name;
        }

        public Location Location { get; }

        private protected static void Check<TType>(Document document, ElementId typeId, ElementId levelId, XYZ start, XYZ end)
        {
            if (document.GetElement(typeId) is not TType)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not valid for this MEP curve.");
            if (document.GetElement(levelId) is not Level)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a level.");
            // A null point throws ArgumentException here, not the ArgumentNullException that Revit
            // raises for a null argument.
            if (start == null || end == null || start.DistanceTo(end) < GeometryTolerance.ShortCurve)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The points are too close together.");
        }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class PipeType : MEPCurveType
    {
        internal PipeType(Document document, string name) : base(document, BuiltInCategory.OST_PipeCurves, name, "Pipe Types") { }
    }

    public class PipingSystemType : MEPSystemType
    {
        internal PipingSystemType(Document document, string name, MEPSystemClassification classification)
            : base(document, BuiltInCategory.OST_PipingSystem, name, classification) { }
    }

    public class Pipe : MEPCurve
    {
        private readonly ElementId _systemTypeId;

        private Pipe(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ start, XYZ end)
            : base(document, BuiltInCategory.OST_PipeCurves, pipeTypeId, levelId, start, end)
        {
            _systemTypeId = systemTypeId;
        }

        public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            Check<PipeType>(document, pipeTypeId, levelId, startPoint, endPoint);
            if (document.GetElement(systemTypeId) is not PipingSystemType)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a piping system type.");
            return document.AddElement(new Pipe(document, systemTypeId, pipeTypeId, levelId, startPoint, endPoint));
        }

        internal override void OnAdded()
        {
            base.OnAdded();
            // The diameter starts at 0 in this stub, while Revit gives a new pipe a size from its
            // type's routing preferences.
            AddBuiltIn(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, StorageType.Double, false, 0.0);
            AddBuiltIn(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM, StorageType.ElementId, false, _systemTypeId);
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class DuctType : MEPCurveType
    {
        /// <summary>
        /// Every duct type reports the family name Rectangular Duct in this stub, whereas Revit
        /// gives round and oval duct types their own family names.
        /// </summary>
        internal DuctType(Document document, string name) : base(document, BuiltInCategory.OST_DuctCurves, name, "Rectangular Duct") { }
    }

    public class MechanicalSystemType : MEPSystemType
    {
        internal MechanicalSystemType(Document document, string name, MEPSystemClassification classification)
            : base(document, BuiltInCategory.OST_DuctSystem, name, classification) { }
    }

    public class Duct : MEPCurve
    {
        private readonly ElementId _systemTypeId;

        private Duct(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ start, XYZ end)
            : base(document, BuiltInCategory.OST_DuctCurves, ductTypeId, levelId, start, end)
        {
            _systemTypeId = systemTypeId;
        }

        public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            Check<DuctType>(document, ductTypeId, levelId, startPoint, endPoint);
            if (document.GetElement(systemTypeId) is not MechanicalSystemType)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a mechanical system type.");
            return document.AddElement(new Duct(document, systemTypeId, ductTypeId, levelId, startPoint, endPoint));
        }

        internal override void OnAdded()
        {
            base.OnAdded();
            // Width and height start at 0 here, while Revit sizes a new duct from its type.
            AddBuiltIn(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, StorageType.Double, false, 0.0);
            AddBuiltIn(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, StorageType.Double, false, 0.0);
            AddBuiltIn(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM, StorageType.ElementId, false, _systemTypeId);
        }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class CableTrayType : MEPCurveType
    {
        /// <summary>
        /// Every cable tray type reports Cable Tray with Fittings here, whereas Revit also has
        /// types of the Cable Tray without Fittings family.
        /// </summary>
        internal CableTrayType(Document document, string name) : base(document, BuiltInCategory.OST_CableTray, name, "Cable Tray with Fittings") { }
    }

    public class CableTray : MEPCurve
    {
        private CableTray(Document document, ElementId cableTrayTypeId, XYZ start, XYZ end, ElementId levelId)
            : base(document, BuiltInCategory.OST_CableTray, cableTrayTypeId, levelId, start, end) { }

        public static CableTray Create(Document document, ElementId cableTrayType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            Check<CableTrayType>(document, cableTrayType, levelId, startPoint, endPoint);
            return document.AddElement(new CableTray(document, cableTrayType, startPoint, endPoint, levelId));
        }

        internal override void OnAdded()
        {
            base.OnAdded();
            AddBuiltIn(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM, StorageType.Double, false, 0.0);
            AddBuiltIn(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM, StorageType.Double, false, 0.0);
        }
    }
}
