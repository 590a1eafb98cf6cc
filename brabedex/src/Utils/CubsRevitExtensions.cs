using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using brabedex.Models.CubsModel.CubsObject.Geometry;

namespace brabedex.Utils
{
    public static class CubsRevitExtensions
    {
        // CUBS Unit → Revit feet (internal units)
        public static double ToFeet(this Unit unit, double value)
        {
            // Matching is by substring of the enum name. The mm and cm checks must stay before the
            // m check, because "millimeter" and "centimeter" both contain "meter".
            var u = unit.ToString()?.Trim().ToLowerInvariant() ?? string.Empty;

            // Common aliases
            if (u == "ft" || u.Contains("foot") || u.Contains("feet")) return value;
            if (u == "in" || u.Contains("inch")) return value / 12.0;

            // Metric aliases
            if (u == "mm" || u.Contains("millimeter") || u.Contains("millimetre")) return value * (1.0 / 304.8);
            if (u == "cm" || u.Contains("centimeter") || u.Contains("centimetre")) return value * (1.0 / 30.48);
            // 1 m gives about 3.2808 ft.
            if (u == "m"  || u.Contains("meter")      || u.Contains("metre"))      return value * (1.0 / 0.3048);

            // Unknown → assume feet
            return value;
        }

        // double extension
        public static double ToRevit(this double v, Unit cubsUnit)
            => cubsUnit.ToFeet(v);

        // Vector3 → Revit XYZ
        // Vector3 is assumed to be in the given CUBS Unit; we convert per-component to Revit feet.
        public static Autodesk.Revit.DB.XYZ ToXYZ(this Vector3 v, Unit cubsUnit)
            => new Autodesk.Revit.DB.XYZ(cubsUnit.ToFeet(v.X), cubsUnit.ToFeet(v.Y), cubsUnit.ToFeet(v.Z));

        // For places that don’t care about units: identity cast
        public static Autodesk.Revit.DB.XYZ ToXYZRaw(this Vector3 v)
            => new Autodesk.Revit.DB.XYZ(v.X, v.Y, v.Z);

        // normalize 0-length guard
        public static Autodesk.Revit.DB.XYZ SafeNormalize(this Autodesk.Revit.DB.XYZ v)
        {
            var len = v.GetLength();
            // Lengths under 1e-9 ft return +Z instead of dividing by nearly zero.
            if (len < 1e-9) return Autodesk.Revit.DB.XYZ.BasisZ;
            return v / len;
        }

        public static IList<Vector3> OuterLoopPoints(this object profile)
        {
            return new List<Vector3>();
        }
    }
}
