// Stand-in for Revit's API (Autodesk.Revit.DB), written from the add-in's callers: the built-in
// categories and parameters it names, with their display names. The numbers are the stand-in's own.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// This stub defines only these categories, while Revit's enum has many more members.
    /// </summary>
    public enum BuiltInCategory : long
    {
        INVALID = -1,
        OST_GenericModel = -2000100,
        OST_Walls,
        OST_Floors,
        OST_StructuralColumns,
        OST_StructuralFraming,
        OST_StructuralFoundation,
        OST_Mass,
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
        OST_RoomSeparationLines,
        OST_DetailComponents,
        OST_Levels,
        OST_Views,
        OST_Materials,
        OST_PipingSystem,
        OST_DuctSystem,
    }

    /// <summary>
    /// This stub defines only these parameters, while Revit's enum has many more members.
    /// </summary>
    public enum BuiltInParameter : long
    {
        INVALID = -1,
        ELEM_CATEGORY_PARAM = -1000100,
        ALL_MODEL_INSTANCE_COMMENTS,
        ROOM_NAME,
        ROOM_NUMBER,
        ROOM_UPPER_OFFSET,
        ROOM_LEVEL_ID,
        LEVEL_ELEV,
        PLAN_APPLICABLE_COLOR_SCHEME_LEGEND_SWITCH,
        STRUCTURAL_MATERIAL_PARAM,
        STRUCTURAL_BEND_DIR_ANGLE,
        WALL_BASE_OFFSET,
        WALL_USER_HEIGHT_PARAM,
        FLOOR_HEIGHTABOVELEVEL_PARAM,
        RBS_PIPE_DIAMETER_PARAM,
        RBS_CURVE_WIDTH_PARAM,
        RBS_CURVE_HEIGHT_PARAM,
        RBS_CABLETRAY_WIDTH_PARAM,
        RBS_CABLETRAY_HEIGHT_PARAM,
        RBS_PIPING_SYSTEM_TYPE_PARAM,
        RBS_DUCT_SYSTEM_TYPE_PARAM,
    }

    /// <summary>
    /// This stub defines only these classifications, while Revit's enum has more.
    /// </summary>
    public enum MEPSystemClassification
    {
        UndefinedSystemClassification,
        SupplyAir,
        ReturnAir,
        ExhaustAir,
        SupplyHydronic,
        ReturnHydronic,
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
            (BuiltInCategory.OST_StructuralColumns, "Structural Columns", CategoryType.Model, true, true),
            (BuiltInCategory.OST_StructuralFraming, "Structural Framing", CategoryType.Model, true, true),
            (BuiltInCategory.OST_StructuralFoundation, "Structural Foundations", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Mass, "Mass", CategoryType.Model, true, true),
            (BuiltInCategory.OST_Rooms, "Rooms", CategoryType.Model, true, false),
            (BuiltInCategory.OST_MEPSpaces, "Spaces", CategoryType.Model, true, false),
            (BuiltInCategory.OST_PipeCurves, "Pipes", CategoryType.Model, true, true),
            (BuiltInCategory.OST_DuctCurves, "Ducts", CategoryType.Model, true, true),
            (BuiltInCategory.OST_CableTray, "Cable Trays", CategoryType.Model, true, true),
            (BuiltInCategory.OST_PipingSystem, "Piping Systems", CategoryType.Model, true, false),
            (BuiltInCategory.OST_DuctSystem, "Duct Systems", CategoryType.Model, true, false),
            (BuiltInCategory.OST_MechanicalEquipment, "Mechanical Equipment", CategoryType.Model, true, true),
            (BuiltInCategory.OST_RoomTags, "Room Tags", CategoryType.Annotation, false, false),
            (BuiltInCategory.OST_MEPSpaceTags, "Space Tags", CategoryType.Annotation, false, false),
            (BuiltInCategory.OST_TextNotes, "Text Notes", CategoryType.Annotation, false, false),
            (BuiltInCategory.OST_ColorFillLegends, "Color Fill Legends", CategoryType.Annotation, false, false),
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
            [BuiltInParameter.ROOM_UPPER_OFFSET] = "Limit Offset",
            [BuiltInParameter.ROOM_LEVEL_ID] = "Level",
            [BuiltInParameter.LEVEL_ELEV] = "Elevation",
            [BuiltInParameter.PLAN_APPLICABLE_COLOR_SCHEME_LEGEND_SWITCH] = "Color Scheme Legend",
            [BuiltInParameter.STRUCTURAL_MATERIAL_PARAM] = "Structural Material",
            [BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE] = "Cross-Section Rotation",
            [BuiltInParameter.WALL_BASE_OFFSET] = "Base Offset",
            [BuiltInParameter.WALL_USER_HEIGHT_PARAM] = "Unconnected Height",
            [BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM] = "Height Offset From Level",
            [BuiltInParameter.RBS_PIPE_DIAMETER_PARAM] = "Diameter",
            [BuiltInParameter.RBS_CURVE_WIDTH_PARAM] = "Width",
            [BuiltInParameter.RBS_CURVE_HEIGHT_PARAM] = "Height",
            [BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM] = "Width",
            [BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM] = "Height",
            [BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM] = "System Type",
            [BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM] = "System Type",
        };

        internal static string Label(BuiltInParameter p) => Labels.TryGetValue(p, out var l) ? l : p.ToString();
    }
}
