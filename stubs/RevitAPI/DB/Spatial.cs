// Stand-in for Revit's API (Autodesk.Revit.DB.Architecture / .Mechanical), written from the
// add-in's callers: rooms and spaces with their tags; plus the one namespace the add-in imports
// without using a type from it (Structure.StructuralSections).
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class SpatialElement : Element
    {
        private readonly string _initialName;
        private readonly string _number;

        internal SpatialElement(Document document, Level level, BuiltInCategory category, string name, string number) : base(document)
        {
            LevelId = level.Id;
            Category = document.Settings.Categories.get_Item(category);
            _initialName = name;
            _number = number;
        }

        public override string Name
        {
            get => get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? _initialName;
            set => get_Parameter(BuiltInParameter.ROOM_NAME).Set(value ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("value"));
        }

        internal override void OnAdded()
        {
            base.OnAdded();
            AddBuiltIn(BuiltInParameter.ROOM_NAME, StorageType.String, false, _initialName);
            AddBuiltIn(BuiltInParameter.ROOM_NUMBER, StorageType.String, false, _number);
            AddBuiltIn(BuiltInParameter.ROOM_LEVEL_ID, StorageType.ElementId, true, LevelId);
        }
    }

    public class SpatialElementTag : Element
    {
        internal SpatialElementTag(Document document, ElementId taggedId, ElementId viewId, FamilySymbol type, BuiltInCategory category) : base(document)
        {
            TaggedLocalElementId = taggedId;
            OwnerViewId = viewId;
            TypeId = type.Id;
            Category = document.Settings.Categories.get_Item(category);
            Name = type.Name;
        }

        public ElementId TaggedLocalElementId { get; }

        internal override bool DependsOn(ISet<ElementId> deleted) => base.DependsOn(deleted) || deleted.Contains(TaggedLocalElementId);
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        internal Room(Document document, Level level, string number)
            : base(document, level, BuiltInCategory.OST_Rooms, "Room", number) { }

        internal override void OnAdded()
        {
            base.OnAdded();
            // Revit's default limit offset: 8'.
            AddBuiltIn(BuiltInParameter.ROOM_UPPER_OFFSET, StorageType.Double, false, 8.0);
        }
    }

    public class RoomTag : SpatialElementTag
    {
        internal RoomTag(Document document, Room room, ElementId viewId, FamilySymbol type)
            : base(document, room.Id, viewId, type, BuiltInCategory.OST_RoomTags) { }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
        internal Space(Document document, Level level, string number)
            : base(document, level, BuiltInCategory.OST_MEPSpaces, "Space", number) { }
    }

    public class SpaceTag : SpatialElementTag
    {
        internal SpaceTag(Document document, Space space, ElementId viewId, FamilySymbol type)
            : base(document, space.Id, viewId, type, BuiltInCategory.OST_MEPSpaceTags) { }
    }
}

// A namespace the add-in imports but uses no type of: a placeholder keeps it in existence.
namespace Autodesk.Revit.DB.Structure.StructuralSections
{
    internal static class NamespacePlaceholder { }
}
