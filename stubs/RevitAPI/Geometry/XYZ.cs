// Stand-in for Revit's API (XYZ, UV), written from the add-in's callers. Reference types with
// value contents and no ==/!= overloads: the add-in compares them with null and by reference.
using System;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero { get; } = new XYZ(0, 0, 0);
        public static XYZ BasisX { get; } = new XYZ(1, 0, 0);
        public static XYZ BasisY { get; } = new XYZ(0, 1, 0);
        public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double s) => new XYZ(a.X * s, a.Y * s, a.Z * s);
        public static XYZ operator /(XYZ a, double s) => new XYZ(a.X / s, a.Y / s, a.Z / s);

        public XYZ Multiply(double s) => this * s;

        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;

        public XYZ CrossProduct(XYZ o) =>
            new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);

        public double GetLength() => Math.Sqrt(DotProduct(this));

        public double DistanceTo(XYZ o) => (this - o).GetLength();

        /// <summary>A zero vector stays zero.</summary>
        public XYZ Normalize()
        {
            var len = GetLength();
            return len > 0 ? this / len : Zero;
        }

        public bool IsZeroLength() => GetLength() <= 1e-9;

        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);

        public bool IsAlmostEqualTo(XYZ o, double tolerance) => DistanceTo(o) <= tolerance;

        public override string ToString() => $"({X:0.000000000}, {Y:0.000000000}, {Z:0.000000000})";
    }

    public class UV
    {
        public UV(double u, double v)
        {
            U = u;
            V = v;
        }

        public double U { get; }
        public double V { get; }

        public override string ToString() => $"({U:0.000000000}, {V:0.000000000})";
    }
}
