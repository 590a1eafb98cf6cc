// Stand-in for Revit's API (Solid, Mesh, SolidOptions, GeometryCreationUtilities, SolidUtils),
// written from the add-in's callers. A solid keeps its vertices (arcs tessellated) for its
// bounding box and a volume computed exactly from its profiles: net profile area (outer loops
// minus holes, arcs exact) times the height along the profile normal.
using System;
using System.Collections.Generic;
using System.Linq;
using RevitExceptions = Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
    public class Solid : GeometryObject
    {
        private readonly List<XYZ> _vertices;

        internal Solid(IEnumerable<XYZ> vertices, double volume)
        {
            _vertices = vertices.ToList();
            Volume = volume;
        }

        public double Volume { get; }

        internal BoundingBoxXYZ GetBoundingBox() => new BoundingBoxXYZ
        {
            Min = new XYZ(_vertices.Min(p => p.X), _vertices.Min(p => p.Y), _vertices.Min(p => p.Z)),
            Max = new XYZ(_vertices.Max(p => p.X), _vertices.Max(p => p.Y), _vertices.Max(p => p.Z)),
        };

        internal IReadOnlyList<XYZ> Vertices => _vertices;
    }

    /// <summary>Triangles that do not close into a solid.</summary>
    public class Mesh : GeometryObject
    {
        internal Mesh(IList<XYZ> triangleCorners) { Vertices = triangleCorners; }

        /// <summary>Three corners per triangle.</summary>
        public IList<XYZ> Vertices { get; }
    }

    public class SolidOptions
    {
        public SolidOptions(ElementId materialId, ElementId graphicsStyleId)
        {
        }
    }

    public static class GeometryCreationUtilities
    {
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist) =>
            CreateExtrusionGeometry(profileLoops, extrusionDir, extrusionDist, null);

        /// <summary>
        /// Extrudes closed coplanar loops by extrusionDist along extrusionDir (made unit length).
        /// Throws InvalidOperationException for no loops, open or non-planar loops, a direction
        /// in the profile plane, or a distance that is not positive.
        /// </summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist,
            SolidOptions options)
        {
            if (extrusionDir == null) throw new RevitExceptions.ArgumentNullException("extrusionDir is null.");
            var plane = ProfilePlane(profileLoops, out var area);
            var dir = extrusionDir.Normalize();
            var along = Math.Abs(dir.DotProduct(plane.Normal));
            if (along < 1e-9)
                throw new RevitExceptions.InvalidOperationException("The extrusion direction lies in the profile plane.");
            if (!(extrusionDist > 0) || double.IsInfinity(extrusionDist))
                throw new RevitExceptions.InvalidOperationException("The extrusion distance must be positive.");

            var bottom = profileLoops.SelectMany(l => l.Points()).ToList();
            var top = bottom.Select(p => p + dir * extrusionDist);
            return new Solid(bottom.Concat(top), area * extrusionDist * along);
        }

        /// <summary>
        /// Sweeps closed coplanar profile loops along the path, starting at the point given by
        /// the raw parameter on path curve pathAttachmentCrvIdx. The profile keeps its angle to
        /// the path, so the volume is the net area times the path length times the cosine
        /// between the profile normal and the path there; corner overlaps are not subtracted.
        /// </summary>
        public static Solid CreateSweptGeometry(CurveLoop sweepPath, int pathAttachmentCrvIdx, double pathAttachmentParam,
            IList<CurveLoop> profileLoops, SolidOptions solidOptions)
        {
            if (sweepPath == null) throw new RevitExceptions.ArgumentNullException("sweepPath is null.");
            var path = sweepPath.ToList();
            if (pathAttachmentCrvIdx < 0 || pathAttachmentCrvIdx >= path.Count)
                throw new RevitExceptions.ArgumentOutOfRangeException("pathAttachmentCrvIdx is out of range.");
            var plane = ProfilePlane(profileLoops, out var area);

            var attachCurve = path[pathAttachmentCrvIdx];
            var attach = attachCurve.Evaluate(pathAttachmentParam, false);
            var tangent = Tangent(attachCurve, pathAttachmentParam);
            var along = Math.Abs(tangent.DotProduct(plane.Normal));
            if (along < 1e-9)
                throw new RevitExceptions.InvalidOperationException("The profile plane contains the sweep path direction.");

            var profile = profileLoops.SelectMany(l => l.Points()).ToList();
            var vertices = new List<XYZ>();
            foreach (var curve in path)
            {
                var pts = curve.Tessellate();
                for (var i = 0; i < pts.Count - 1; i++)
                {
                    var turn = Rotation(tangent, (pts[i + 1] - pts[i]).Normalize());
                    foreach (var p in new[] { pts[i], pts[i + 1] })
                        vertices.AddRange(profile.Select(q => p + turn.OfVector(q - attach)));
                }
            }
            return new Solid(vertices, area * along * path.Sum(c => c.Length));
        }

        private static XYZ Tangent(Curve curve, double rawParam)
        {
            var a = curve.Evaluate(rawParam, false);
            var step = curve is Line ? 1.0 : 1e-6;
            var b = curve.Evaluate(rawParam + step, false);
            return (b - a).Normalize();
        }

        /// <summary>The smallest rotation taking unit vector from onto unit vector to.</summary>
        private static Transform Rotation(XYZ from, XYZ to)
        {
            var axis = from.CrossProduct(to);
            var angle = Math.Atan2(axis.GetLength(), from.DotProduct(to));
            if (axis.GetLength() > 1e-12) return Transform.CreateRotation(axis, angle);
            if (angle < Math.PI / 2) return Transform.Identity;
            var side = Math.Abs(from.X) < 0.9 ? XYZ.BasisX : XYZ.BasisY;
            return Transform.CreateRotation(from.CrossProduct(side), Math.PI);
        }

        /// <summary>
        /// Checks that the loops are closed and share one plane, and gives their net area: a loop
        /// lying inside an odd number of the others is a hole.
        /// </summary>
        internal static Plane ProfilePlane(IList<CurveLoop> loops, out double area)
        {
            if (loops == null || loops.Count == 0 || loops.Any(l => l == null || l.NumberOfCurves() == 0))
                throw new RevitExceptions.InvalidOperationException("No profile loop to build a solid from.");
            if (loops.Any(l => l.IsOpen()))
                throw new RevitExceptions.InvalidOperationException("A profile loop is open.");
            var plane = loops[0].GetPlane();
            if (loops.SelectMany(l => l.Points()).Any(p => Math.Abs((p - plane.Origin).DotProduct(plane.Normal)) > GeometryTolerance.Vertex))
                throw new RevitExceptions.InvalidOperationException("The profile loops are not in one plane.");

            List<(double U, double V)> Flat(IEnumerable<XYZ> pts) =>
                pts.Select(p => ((p - plane.Origin).DotProduct(plane.XVec), (p - plane.Origin).DotProduct(plane.YVec))).ToList();
            var polygons = loops.Select(l => Flat(l.Points())).ToList();
            area = 0;
            for (var i = 0; i < loops.Count; i++)
            {
                var probe = Flat(new[] { loops[i].First().Evaluate(0.5, true) })[0];
                var depth = Enumerable.Range(0, loops.Count).Count(j => j != i && Inside(probe, polygons[j]));
                var loopArea = Math.Abs(loops[i].VectorArea().DotProduct(plane.Normal));
                area += depth % 2 == 0 ? loopArea : -loopArea;
            }
            if (area <= 1e-12)
                throw new RevitExceptions.InvalidOperationException("The profile loops enclose no area.");
            return plane;
        }

        private static bool Inside((double U, double V) p, List<(double U, double V)> polygon)
        {
            var inside = false;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                var a = polygon[i];
                var b = polygon[j];
                if ((a.V > p.V) != (b.V > p.V) && p.U < (b.U - a.U) * (p.V - a.V) / (b.V - a.V) + a.U)
                    inside = !inside;
            }
            return inside;
        }
    }

    public static class SolidUtils
    {
        public static Solid CreateTransformed(Solid solid, Transform transform)
        {
            if (solid == null || transform == null)
                throw new RevitExceptions.ArgumentNullException("solid or transform is null.");
            return new Solid(solid.Vertices.Select(transform.OfPoint), solid.Volume * Math.Abs(transform.Determinant));
        }
    }
}
