// Stand-in for Revit's API (GeometryObject, Curve, Line, Arc, Point, Plane, curve intersection),
// written from the add-in's callers. Lines and arcs are exact; Tessellate gives arcs in 1° steps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RevitExceptions = Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
    /// <summary>Revit's tolerances in feet.</summary>
    internal static class GeometryTolerance
    {
        /// <summary>Shortest curve Revit accepts (Application.ShortCurveTolerance, about 0.78 mm).</summary>
        public const double ShortCurve = 0.00256026455729167;

        /// <summary>Points closer than this are one vertex (Application.VertexTolerance, about 0.16 mm).</summary>
        public const double Vertex = 0.0005233;
    }

    public class GeometryObject
    {
        internal GeometryObject() { }
    }

    /// <summary>
    /// Holds no coordinates in this stub, unlike Revit's Point, whose Coord property gives its
    /// location.
    /// </summary>
    public class Point : GeometryObject
    {
    }

    /// <summary>
    /// Only the internal constructor builds a plane here, whereas Revit's Plane is made through
    /// public static methods such as CreateByNormalAndOrigin.
    /// </summary>
    public class Plane
    {
        internal Plane(XYZ origin, XYZ normal, XYZ xVec)
        {
            Origin = origin;
            Normal = normal;
            XVec = xVec;
            YVec = normal.CrossProduct(xVec);
        }

        public XYZ Origin { get; }
        public XYZ Normal { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }
    }

    public enum SetComparisonResult
    {
        Subset,
        Superset,
        Equal,
        Disjoint,
        Overlap,
    }

    /// <summary>
    /// Carries only the point in this stub; Revit's IntersectionResult also exposes values such as
    /// UVPoint, Parameter and Distance.
    /// </summary>
    public class IntersectionResult
    {
        internal IntersectionResult(XYZ point) { XYZPoint = point; }

        public XYZ XYZPoint { get; }
    }

    public class IntersectionResultArray : IEnumerable<IntersectionResult>
    {
        private readonly List<IntersectionResult> _items;

        internal IntersectionResultArray(IEnumerable<XYZ> points)
        {
            _items = points.Select(p => new IntersectionResult(p)).ToList();
        }

        public IEnumerator<IntersectionResult> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Curve : GeometryObject
    {
        internal Curve() { }

        public abstract double Length { get; }

        public XYZ GetEndPoint(int index)
        {
            if (index != 0 && index != 1)
                throw new RevitExceptions.ArgumentOutOfRangeException("The index must be 0 or 1.");
            return Evaluate(index, true);
        }

        /// <summary>normalized: 0 is the start and 1 the end; otherwise the raw parameter.</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);

        /// <summary>Points along the curve, both ends included.</summary>
        internal abstract IList<XYZ> Tessellate();

        /// <summary>Half the integral of r × dr along the curve: a closed loop's vector area.</summary>
        internal abstract XYZ AreaMoment();

        /// <summary>
        /// Disjoint with null results, or the meeting points: one for a crossing, the ends of the
        /// shared piece for collinear lines. Lines with lines or arcs are met exactly, two arcs
        /// through their tessellations.
        /// </summary>
        public SetComparisonResult Intersect(Curve other, out IntersectionResultArray results)
        {
            results = null;
            if (this is Line a && other is Line b)
            {
                var kind = IntersectSegments(a.GetEndPoint(0), a.GetEndPoint(1), b.GetEndPoint(0), b.GetEndPoint(1), out var pts);
                if (kind == SetComparisonResult.Disjoint) return kind;
                results = new IntersectionResultArray(pts);
                return kind;
            }

            if ((this is Line || other is Line) && (this is Arc || other is Arc))
            {
                var pts = this is Line l ? ((Arc)other).MeetLine(l) : ((Arc)this).MeetLine((Line)other);
                if (pts.Count == 0) return SetComparisonResult.Disjoint;
                results = new IntersectionResultArray(pts);
                return SetComparisonResult.Overlap;
            }

            // Two arcs are met through their 1° tessellations, so the points found lie on the
            // chords rather than exactly on the arcs, whereas Revit intersects the curves
            // themselves.
            var found = new List<XYZ>();
            var pa = Tessellate();
            var pb = other.Tessellate();
            for (var i = 0; i < pa.Count - 1; i++)
                for (var j = 0; j < pb.Count - 1; j++)
                    if (IntersectSegments(pa[i], pa[i + 1], pb[j], pb[j + 1], out var pts) != SetComparisonResult.Disjoint)
                        found.AddRange(pts.Where(p => !found.Any(f => f.IsAlmostEqualTo(p, GeometryTolerance.Vertex))));
            if (found.Count == 0) return SetComparisonResult.Disjoint;
            results = new IntersectionResultArray(found);
            return SetComparisonResult.Overlap;
        }

        private static SetComparisonResult IntersectSegments(XYZ p0, XYZ p1, XYZ q0, XYZ q1, out List<XYZ> points)
        {
            const double tol = GeometryTolerance.Vertex;
            points = new List<XYZ>();
            var d1 = p1 - p0;
            var d2 = q1 - q0;
            var len1 = d1.GetLength();
            var len2 = d2.GetLength();
            var u1 = d1 / len1;
            var u2 = d2 / len2;
            var n = u1.CrossProduct(u2);

            if (n.GetLength() < 1e-12)
            {
                // Parallel: only collinear lines can share a piece.
                var off = q0 - p0;
                if ((off - u1 * off.DotProduct(u1)).GetLength() > tol) return SetComparisonResult.Disjoint;
                var s0 = (q0 - p0).DotProduct(u1);
                var s1 = (q1 - p0).DotProduct(u1);
                var lo = Math.Max(0, Math.Min(s0, s1));
                var hi = Math.Min(len1, Math.Max(s0, s1));
                if (hi < lo - tol) return SetComparisonResult.Disjoint;
                if (hi - lo <= tol)
                {
                    points.Add(p0 + u1 * ((lo + hi) / 2));
                    return SetComparisonResult.Overlap;
                }
                points.Add(p0 + u1 * lo);
                points.Add(p0 + u1 * hi);
                var thisInside = Math.Min(s0, s1) <= tol && Math.Max(s0, s1) >= len1 - tol;
                var otherInside = Math.Min(s0, s1) >= -tol && Math.Max(s0, s1) <= len1 + tol;
                if (thisInside && otherInside) return SetComparisonResult.Equal;
                if (thisInside) return SetComparisonResult.Subset;
                if (otherInside) return SetComparisonResult.Superset;
                return SetComparisonResult.Overlap;
            }

            // Closest points of the two infinite lines.
            var w = p0 - q0;
            var b = u1.DotProduct(u2);
            var d = u1.DotProduct(w);
            var e = u2.DotProduct(w);
            var denom = 1 - b * b;
            var s = (b * e - d) / denom;
            var t = (e - b * d) / denom;
            var pa = p0 + u1 * s;
            var pb = q0 + u2 * t;
            if (pa.DistanceTo(pb) > tol) return SetComparisonResult.Disjoint;
            if (s < -tol || s > len1 + tol || t < -tol || t > len2 + tol) return SetComparisonResult.Disjoint;
            points.Add(pa);
            return SetComparisonResult.Overlap;
        }
    }

    public class Line : Curve
    {
        private readonly XYZ _start;
        private readonly XYZ _end;

        private Line(XYZ start, XYZ end)
        {
            _start = start;
            _end = end;
        }

        /// <summary>Throws for ends closer than Revit's short-curve tolerance.</summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1 == null || endpoint2 == null)
                throw new RevitExceptions.ArgumentNullException("An end point is null.");
            if (endpoint1.DistanceTo(endpoint2) < GeometryTolerance.ShortCurve)
                throw new RevitExceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line(endpoint1, endpoint2);
        }

        public XYZ Direction => (_end - _start).Normalize();

        public override double Length => _start.DistanceTo(_end);

        /// <summary>The raw parameter is the distance from the start.</summary>
        public override XYZ Evaluate(double parameter, bool normalized) =>
            normalized ? _start + (_end - _start) * parameter : _start + Direction * parameter;

        internal override IList<XYZ> Tessellate() => new List<XYZ> { _start, _end };

        internal override XYZ AreaMoment() => _start.CrossProduct(_end) / 2;
    }

    public class Arc : Curve
    {
        private readonly XYZ _center;
        private readonly double _radius;
        private readonly double _start;
        private readonly double _end;
        private readonly XYZ _xAxis;
        private readonly XYZ _yAxis;

        private Arc(XYZ center, double radius, double start, double end, XYZ xAxis, XYZ yAxis)
        {
            _center = center;
            _radius = radius;
            _start = start;
            _end = end;
            _xAxis = xAxis;
            _yAxis = yAxis;
        }

        /// <summary>
        /// Runs counter-clockwise about xAxis × yAxis from startAngle to endAngle (radians, from
        /// xAxis). The axes must be unit length and perpendicular, and the sweep more than zero
        /// and at most a full turn.
        /// </summary>
        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            if (center == null || xAxis == null || yAxis == null)
                throw new RevitExceptions.ArgumentNullException("An argument is null.");
            if (Math.Abs(xAxis.GetLength() - 1) > 1e-9 || Math.Abs(yAxis.GetLength() - 1) > 1e-9)
                throw new RevitExceptions.ArgumentException("xAxis and yAxis must be unit vectors.");
            if (Math.Abs(xAxis.DotProduct(yAxis)) > 1e-9)
                throw new RevitExceptions.ArgumentsInconsistentException("xAxis and yAxis must be orthogonal.");
            if (endAngle <= startAngle || endAngle - startAngle > 2 * Math.PI + 1e-9)
                throw new RevitExceptions.ArgumentsInconsistentException("The angles do not give a valid arc.");
            if (radius * (endAngle - startAngle) < GeometryTolerance.ShortCurve)
                throw new RevitExceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Arc(center, radius, startAngle, endAngle, xAxis, yAxis);
        }

        public override double Length => _radius * (_end - _start);

        private XYZ At(double angle) => _center + (_xAxis * Math.Cos(angle) + _yAxis * Math.Sin(angle)) * _radius;

        /// <summary>The raw parameter is the angle.</summary>
        public override XYZ Evaluate(double parameter, bool normalized) =>
            At(normalized ? _start + (_end - _start) * parameter : parameter);

        internal override IList<XYZ> Tessellate()
        {
            var n = Math.Max(2, (int)Math.Ceiling((_end - _start) / (Math.PI / 180)));
            return Enumerable.Range(0, n + 1).Select(i => Evaluate((double)i / n, true)).ToList();
        }

        /// <summary>Points where a line meets this arc, by the line-circle equation.</summary>
        internal List<XYZ> MeetLine(Line line)
        {
            const double tol = GeometryTolerance.Vertex;
            var p0 = line.GetEndPoint(0);
            var u = line.Direction;
            var n = _xAxis.CrossProduct(_yAxis);
            var candidates = new List<double>();
            var un = u.DotProduct(n);
            var hn = (p0 - _center).DotProduct(n);
            if (Math.Abs(un) > 1e-12)
            {
                candidates.Add(-hn / un);
            }
            else if (Math.Abs(hn) <= tol)
            {
                // In the arc's plane: |p0 + u s - c| = r.
                var w = p0 - _center;
                var b = u.DotProduct(w);
                var disc = b * b - (w.DotProduct(w) - _radius * _radius);
                if (disc >= 0)
                {
                    candidates.Add(-b - Math.Sqrt(disc));
                    if (disc > 0) candidates.Add(-b + Math.Sqrt(disc));
                }
            }

            var found = new List<XYZ>();
            foreach (var s in candidates)
            {
                if (s < -tol || s > line.Length + tol) continue;
                var p = p0 + u * s;
                var d = p - _center;
                if (Math.Abs(d.GetLength() - _radius) > tol) continue;
                var angle = Math.Atan2(d.DotProduct(_yAxis), d.DotProduct(_xAxis));
                while (angle < _start - 1e-9) angle += 2 * Math.PI;
                while (angle > _end + 1e-9 && angle - 2 * Math.PI >= _start - 1e-9) angle -= 2 * Math.PI;
                if (angle * _radius < _start * _radius - tol || angle * _radius > _end * _radius + tol) continue;
                if (!found.Any(f => f.IsAlmostEqualTo(p, tol))) found.Add(p);
            }
            return found;
        }

        internal override XYZ AreaMoment() =>
            (_center.CrossProduct(At(_end) - At(_start))
             + _xAxis.CrossProduct(_yAxis) * (_radius * _radius * (_end - _start))) / 2;
    }
}
