// Stand-in for Revit's API (Autodesk.Revit.Creation), written from the add-in's callers: the
// document's factory for rooms, spaces, tags, boundary lines and family instances, and the
// application's factory for category sets and parameter bindings.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Document : APIObject
    {
        private readonly Autodesk.Revit.DB.Document _document;

        internal Document(Autodesk.Revit.DB.Document document) { _document = document; }

        /// <summary>Places a room; it gets a "room not enclosed" warning unless room separation lines on its level enclose the point.</summary>
        public Room NewRoom(Level level, UV point)
        {
            CheckLevel(level);
            // The room takes nothing from the point here, unlike Revit, which places the new room
            // at that point; the point is used only for the enclosure test below.
            var room = _document.AddElement(new Room(_document, level, NextNumber<Room>()));
            // In this stub only room separation lines on the level count as boundaries, found by
            // an even-odd crossing test, whereas Revit also bounds rooms by walls and other
            // room-bounding elements.
            if (!IsEnclosed(level, point))
            {
                _document.PendingFailures.Add(new FailureMessageAccessor(BuiltInFailures.RoomFailures.RoomNotEnclosed,
                    FailureSeverity.Warning));
            }
            return room;
        }

        public Space NewSpace(Level level, UV point)
        {
            CheckLevel(level);
            // The point is ignored and no enclosure warning is ever posted, unlike Revit, which
            // places the space at that point.
            return _document.AddElement(new Space(_document, level, NextNumber<Space>()));
        }

        public RoomTag NewRoomTag(LinkElementId roomId, UV point, ElementId viewId)
        {
            if (_document.GetElement(roomId?.HostElementId) is not Room room)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element is not a room.");
            var view = PlanView(viewId);
            var type = DefaultTagType(BuiltInCategory.OST_RoomTags);
            // The point is ignored, so the tag has no position, unlike Revit, which places the tag
            // at that point.
            return _document.AddElement(new RoomTag(_document, room, view.Id, type));
        }

        public SpaceTag NewSpaceTag(Space space, UV point, View view)
        {
            if (space == null || _document.GetElement(space.Id) != space)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The space is not in the document.");
            var plan = PlanView(view?.Id);
            var type = DefaultTagType(BuiltInCategory.OST_MEPSpaceTags);
            return _document.AddElement(new SpaceTag(_document, space, plan.Id, type));
        }

        public ModelCurveArray NewRoomBoundaryLines(SketchPlane sketchPlane, CurveArray curves, View view)
        {
            if (sketchPlane == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("sketchPlane");
            if (curves == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("curves");
            PlanView(view?.Id);
            var result = new ModelCurveArray();
            foreach (Curve curve in curves)
                result.Append(_document.AddElement(new ModelCurve(_document, curve, sketchPlane, BuiltInCategory.OST_RoomSeparationLines)));
            return result;
        }

        /// <summary>A beam, brace or column along the curve (a column's curve runs from its base up).</summary>
        public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            if (curve == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("curve");
            if (structuralType != StructuralType.Beam && structuralType != StructuralType.Brace && structuralType != StructuralType.Column)
                throw new Autodesk.Revit.Exceptions.ArgumentException("Only beams, braces and columns are placed along a curve.");
            if (curve.Length < GeometryTolerance.ShortCurve)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The curve is too short.");
            CheckSymbol(symbol);
            CheckLevel(level);
            return _document.AddElement(new FamilyInstance(_document, symbol, level, new LocationCurve(curve)));
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            if (location == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("location");
            CheckSymbol(symbol);
            CheckLevel(level);
            // The location and the structural type are ignored, and the instance gets an empty
            // location point, unlike Revit, which places the instance at the given point.
            return _document.AddElement(new FamilyInstance(_document, symbol, level, new LocationPoint()));
        }

        private void CheckSymbol(FamilySymbol symbol)
        {
            if (symbol == null || _document.GetElement(symbol.Id) != symbol)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not in the document.");
            if (!symbol.IsActive)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not active.");
        }

        private void CheckLevel(Level level)
        {
            if (level == null || _document.GetElement(level.Id) != level)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The level is not in the document.");
        }

        private View PlanView(ElementId viewId)
        {
            if (_document.GetElement(viewId) is not ViewPlan view)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The view is not a plan view.");
            return view;
        }

        private FamilySymbol DefaultTagType(BuiltInCategory category) =>
            new FilteredElementCollector(_document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .FirstOrDefault(s => s.Category?.BuiltInCategory == category)
            ?? throw new Autodesk.Revit.Exceptions.InvalidOperationException("No tag type of that category is loaded.");

        private string NextNumber<T>() where T : SpatialElement =>
            (new FilteredElementCollector(_document).OfClass(typeof(T)).Count() + 1).ToString();

        /// <summary>Even-odd test of the point against the room separation lines on the level.</summary>
        private bool IsEnclosed(Level level, UV point)
        {
            int crossings = 0;
            foreach (var line in new FilteredElementCollector(_document).OfClass(typeof(ModelCurve)).Cast<ModelCurve>()
                         .Where(c => c.LevelId == level.Id && c.Category?.BuiltInCategory == BuiltInCategory.OST_RoomSeparationLines))
            {
                XYZ a = line.GeometryCurve.GetEndPoint(0), b = line.GeometryCurve.GetEndPoint(1);
                if ((a.Y > point.V) != (b.Y > point.V) && point.U < a.X + (point.V - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                    crossings++;
            }
            return crossings % 2 == 1;
        }
    }

    public class Application : APIObject
    {
        public CategorySet NewCategorySet() => new CategorySet();

        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);

        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
    }
}
