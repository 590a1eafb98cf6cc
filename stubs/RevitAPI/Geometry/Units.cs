// Stand-in for Revit's API (ForgeTypeId, UnitTypeId, SpecTypeId, GroupTypeId, UnitUtils), written
// from the add-in's callers. Internal units are Revit's: feet for length, radians for angles.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>Equal when the TypeId strings are equal.</summary>
    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId(string typeId) { TypeId = typeId ?? string.Empty; }

        public string TypeId { get; }

        public bool Equals(ForgeTypeId other) => other is not null && TypeId == other.TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
        public override string ToString() => TypeId;
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("autodesk.unit.unit:meters-1.0.1");
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("autodesk.unit.unit:millimeters-1.0.1");
        public static ForgeTypeId Degrees { get; } = new ForgeTypeId("autodesk.unit.unit:degrees-1.0.1");
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Number { get; } = new ForgeTypeId("autodesk.spec.aec:number-2.0.0");

        public static class String
        {
            public static ForgeTypeId Text { get; } = new ForgeTypeId("autodesk.spec:spec.string-2.0.0");
        }
    }

    public static class GroupTypeId
    {
        public static ForgeTypeId Data { get; } = new ForgeTypeId("autodesk.parameter.group:data-1.0.0");
    }

    public static class UnitUtils
    {
        /// <summary>Internal units per one of the unit.</summary>
        private static readonly Dictionary<ForgeTypeId, double> Factors = new Dictionary<ForgeTypeId, double>
        {
            [UnitTypeId.Meters] = 1 / 0.3048,
            [UnitTypeId.Millimeters] = 1 / 304.8,
            [UnitTypeId.Degrees] = Math.PI / 180,
        };

        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * Factor(unitTypeId);

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value / Factor(unitTypeId);

        /// <summary>
        /// Only meters, millimeters and degrees convert in this stub, and any other unit throws
        /// ArgumentException; Revit converts its other units too, such as inches or centimeters.
        /// </summary>
        private static double Factor(ForgeTypeId unitTypeId)
        {
            if (unitTypeId is null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("unitTypeId is null.");
            return Factors.TryGetValue(unitTypeId, out var f)
                ? f
                : throw new Autodesk.Revit.Exceptions.ArgumentException($"{unitTypeId.TypeId} is not a measurable unit.");
        }
    }
}
