/*
 * Maps MEP names to Revit types. System names go to MEPSystemClassification values, and pipe, duct
 * and tray names go to BuiltInCategory values. Both maps are many-to-one. Electrical and
 * extra-low-voltage both map to PowerCircuit, the three pipe names all map to OST_PipeCurves, and
 * tray and trunking both map to OST_CableTray. Each constant appears in only one map, so a system
 * name finds nothing in the curve map and a curve name finds nothing in the system map. Keys are
 * exact display texts compared case-sensitively, and both dictionaries are public and mutable.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace brabedex
{
    public static class Systems
    {
        public const string CHW_PIPE = "Chilled Water Pipe";
        public const string SANITARY_PIPE = "Sanitary Pipe";
        public const string PIPE = "Pipe";
        public const string CABLE_TRAY = "Cable Tray";
        public const string CABLE_TRUNKING = "Cable Trunking";
        public const string DUCT = "Duct";
        public const string AIRCONDITIONING_SYSTEM = "Air Conditioning System";
        public const string ELECTRICAL_SYSTEM = "Electrical System";
        public const string TOILET_EXHAUST_SYSTEM = "Toilet Exhaust";
        public const string ELV_SYSTEM = "Extra Low Voltage System";
        public const string VENT_SYSTEM = "Fully Ventilated Plumbing System";


        /// <summary>
        /// Air conditioning is classed as SupplyHydronic, not as an air system.
        /// </summary>
        public static Dictionary<string, MEPSystemClassification> SystemRevitMap = new Dictionary<string, MEPSystemClassification>
        {
            { AIRCONDITIONING_SYSTEM, MEPSystemClassification.SupplyHydronic },
            { ELECTRICAL_SYSTEM, MEPSystemClassification.PowerCircuit },
            { TOILET_EXHAUST_SYSTEM, MEPSystemClassification.ExhaustAir },
            { ELV_SYSTEM, MEPSystemClassification.PowerCircuit },
            { VENT_SYSTEM, MEPSystemClassification.Vent }
        };

        public static Dictionary<string, BuiltInCategory> MepCurveTypeIdMap = new Dictionary<string, BuiltInCategory>
        {
            { PIPE, BuiltInCategory.OST_PipeCurves },
            { SANITARY_PIPE, BuiltInCategory.OST_PipeCurves },
            { CHW_PIPE, BuiltInCategory.OST_PipeCurves },
            { DUCT, BuiltInCategory.OST_DuctCurves },
            { CABLE_TRAY, BuiltInCategory.OST_CableTray },
            { CABLE_TRUNKING, BuiltInCategory.OST_CableTray },
        };



    }
}
