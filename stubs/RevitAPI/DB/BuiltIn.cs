// Stand-in for Revit's API (Autodesk.Revit.DB), written from the add-in's callers: the built-in
// categories and parameters it names, with their display names. The numbers are the stand-in's own.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory : long
    {
        INVALID = -1,
        OST_GenericModel = -2000100,
        OST_Walls,
        OST_Floors,
        OST_Roofs,
        OST_Ceilings,
        OST_Doors,
        OST_Windows,
        OST_Columns,
        OST_StructuralColumns,
        OST_StructuralFraming,
        OST_StructuralFoundation,
        OST_Stairs,
        OST_Furniture,
        OST_Mass,
        OST_Site,
        OST_Parking,
        OST_Planting,
        OST_Rooms,
        OST_MEPSpaces,
        OST_PipeCurves,
        OST_DuctCurves,
        OST_CableTray,
        OST_MechanicalEquipment,
        OST_RoomTags,
        OST_MEPSpaceTags,
        OST_TextNotes,
        OST_ColorFillLegends,
        OST_Lines,
        OST_RoomSeparationLines,
        OST_DetailComponents,
        OST_Levels,
        OST_Views,
        OST_Materials,
    }

    public enum BuiltInParameter : long
    {
        INVALID = -1,
        ELEM_CATEGORY_PARAM = -1000100,
        ALL_MODEL_INSTANCE_COMMENTS,
        ROOM_NAME,
        ROOM_NUMBER,
        ROOM_HEIGHT,
        ROOM_LEVEL_ID,
        LEVEL_ELEV,
        PLAN_APPLICABLE_COLOR_SCHEME_LEGEND_SWITCH,
        STRUCTURAL_MATERIAL_PARAM,
    }

    public enum MEPSystemClassification
    {
        UndefinedSystemClassification,
        SupplyAir,
        ReturnAir,
        ExhaustAir,
        SupplyHydronic,
        ReturnHydronic,
        DomesticHotWater,
        DomesticColdWater,
        Sanitary,
        Vent,
        PowerCircuit,
    }

    /// <summary>The stand-in's table of built-in categories and parameter labels.</summary>
    internal static class BuiltIns
    {
        // (category, display name, type, allows bound parameters, valid for DirectShape)
        internal static readonly (BuiltInCategory Id, string Name, CategoryType Type, bool Bindable, bool DirectShape)[] Categories =
        {
            (BuiltInCategory.OST_GenericModel, "Generic Models", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Walls, "Walls", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Floors, "Floors", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Roofs, "Roofs", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Ceilings, "Ceilings", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Doors, "Doors", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Windows, "Windows", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Columns, "Columns", CategoryType.Model, true, true),
            (BuiltInCategory.OST_StructuralColumns, "Structural Columns", CategoryType.Model, true, true),
            (BuiltInCategory.OST_StructuralFraming, "Structural Framing", CategoryType.Model, true, true),
            (BuiltInCategory.OST_StructuralFoundation, "Structural Foundations", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Stairs, "Stairs", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Furniture, "Furniture", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Mass, "Mass", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Site, "Site", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Parking, "Parking", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Planting, "Planting", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Rooms, "Rooms", CategoryType.Model, true, false),
            (BuiltInCategory.OST_MEPSpaces, "Spaces", CategoryType.Model, true, false),
            (BuiltInCategory.OST_PipeCurves, "Pipes", CategoryType.Model, true, true),
            (BuiltInCategory.OST_DuctCurves, "Ducts", CategoryType.Model, true, true),
            (BuiltInCategory.OST_CableTray, "Cable Trays", CategoryType.Model, true, true),
            (BuiltInCategory.OST_MechanicalEquipment, "Mechanical Equipment", CategoryType.Model, true, true),
            (BuiltInCategory.OST_RoomTags, "Room Tags", CategoryType.Annotation, false, false),
            (BuiltInCategory.OST_MEPSpaceTags, "Space Tags", CategoryType.Annotation, false, false),
            (BuiltInCategory.OST_TextNotes, "Text Notes", CategoryType.Annotation, false, false),
            (BuiltInCategory.OST_ColorFillLegends, "Color Fill Legends", CategoryType.Annotation, false, false),
            (BuiltInCategory.OST_Lines, "Lines", CategoryType.Model, false, false),
            (BuiltInCategory.OST_RoomSeparationLines, "Room Separation Lines", CategoryType.Model, false, false),
            (BuiltInCategory.OST_DetailComponents, "Detail Items", CategoryType.Annotation, true, false),
            (BuiltInCategory.OST_Levels, "Levels", CategoryType.Annotation, true, false),
            (BuiltInCategory.OST_Views, "Views", CategoryType.Annotation, true, false),
            (BuiltInCategory.OST_Materials, "Materials", CategoryType.Model, true, false),
        };

        internal static readonly Dictionary<BuiltInParameter, string> Labels = new()
        {
            [BuiltInParameter.ELEM_CATEGORY_PARAM] = "Category",
            [BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS] = "Comments",
            [BuiltInParameter.ROOM_NAME] = "Name",
            [BuiltInParameter.ROOM_NUMBER] = "Number",
            [BuiltInParameter.ROOM_HEIGHT] = "Height",
            [BuiltInParameter.ROOM_LEVEL_ID] = "Level",
            [BuiltInParameter.LEVEL_ELEV] = "Elevation",
            [BuiltInParameter.PLAN_APPLICABLE_COLOR_SCHEME_LEGEND_SWITCH] = "Color Scheme Legend",
            [BuiltInParameter.STRUCTURAL_MATERIAL_PARAM] = "Structural Material",
        };

        internal static string Label(BuiltInParameter p) => Labels.TryGetValue(p, out var l) ? l : p.ToString();
    }
}
