/*
 * Writes capped Info log lines for beam rotation diagnostics and provides helpers to format
 * vectors, convert radians to degrees and measure signed angles about an axis. The counter and the
 * switch are static, so the cap is shared by every caller in the process.
 */
using Autodesk.Revit.DB;
using NLog;
using System;
using System.Globalization;

namespace brabedex.Utils
{
    internal static class BeamRotDebug
    {
        public static bool Enabled = true;
        public static int MaxLogs = 80;
        private static int _count = 0;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void Log(string tag, string msg)
        {
            if (!Enabled) return;
            // Once MaxLogs messages have been written, every later call returns silently, because
            // _count is only ever incremented.
            if (_count >= MaxLogs) return;
            _count++;
            Logger.Info($"[LANROLIA-29577][{tag}] {msg}");
        }

        public static string V(XYZ v)
            => $"({v.X.ToString("0.######", CultureInfo.InvariantCulture)}," +
               $"{v.Y.ToString("0.######", CultureInfo.InvariantCulture)}," +
               $"{v.Z.ToString("0.######", CultureInfo.InvariantCulture)})";

        public static double Deg(double rad) => rad * 180.0 / Math.PI;

        public static double SignedAngleOnAxis(XYZ a, XYZ b, XYZ n)
        {
            // The inputs are copied into new vectors before normalizing, so the caller's XYZ
            // values are never touched.
            a = new XYZ(a.X, a.Y, a.Z).Normalize();
            b = new XYZ(b.X, b.Y, b.Z).Normalize();
            n = new XYZ(n.X, n.Y, n.Z).Normalize();

            // Subtracting each vector's component along n projects it onto the plane perpendicular
            // to the axis, so any tilt along the axis does not affect the angle.
            a = (a - n.Multiply(a.DotProduct(n))).Normalize();
            b = (b - n.Multiply(b.DotProduct(n))).Normalize();

            double dot = a.DotProduct(b);
            // Rounding can push the dot product of two unit vectors slightly past ±1, and
            // Math.Acos would then return NaN.
            dot = Math.Max(-1.0, Math.Min(1.0, dot));
            double ang = Math.Acos(dot);

            // The sign follows the right-hand rule about n, so the result lies in [-π, π]. For
            // example, a=(1,0,0), b=(0,1,0), n=(0,0,1) gives a cross product of (0,0,1) and +π/2,
            // and swapping a and b gives -π/2.
            double sign = n.DotProduct(a.CrossProduct(b)) >= 0 ? 1.0 : -1.0;
            return ang * sign;
        }
    }
}
