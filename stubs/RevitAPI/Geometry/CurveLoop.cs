// Stand-in for Revit's API (CurveLoop, CurveArray), written from the add-in's callers. A loop
// takes only curves that start where the previous one ends. CurveArray enumerates object, as the
// real one does.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RevitExceptions = Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new List<Curve>();

        public static CurveLoop Create(IList<Curve> curves)
        {
            if (curves == null) throw new RevitExceptions.ArgumentNullException("curves is null.");
            var loop = new CurveLoop();
            foreach (var c in curves) loop.Append(c);
            return loop;
        }

        /// <summary>Throws when the curve does not start at the end of the last one.</summary>
        public void Append(Curve curve)
        {
            if (curve == null) throw new RevitExceptions.ArgumentNullException("curve is null.");
            if (_curves.Count > 0 &&
                !_curves[_curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0), GeometryTolerance.Vertex))
                throw new RevitExceptions.ArgumentException("The curve is not contiguous with the curve loop.");
            _curves.Add(curve);
        }

        public int NumberOfCurves() => _curves.Count;

        /// <summary>An empty loop counts as open.</summary>
        public bool IsOpen() =>
            _curves.Count == 0 ||
            !_curves[_curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(_curves[0].GetEndPoint(0), GeometryTolerance.Vertex);

        /// <summary>
        /// The plane through the first point whose normal follows the winding (right-hand rule).
        /// Throws for straight or non-planar loops.
        /// </summary>
        public Plane GetPlane()
        {
            var pts = Points();
            var area = VectorArea();
            if (pts.Count < 3 || area.GetLength() < 1e-12)
                throw new RevitExceptions.InvalidOperationException("The curve loop does not define a plane.");
            var normal = area.Normalize();
            var origin = pts[0];
            if (pts.Any(p => System.Math.Abs((p - origin).DotProduct(normal)) > GeometryTolerance.Vertex))
                throw new RevitExceptions.InvalidOperationException("The curve loop is not planar.");
            var far = pts.OrderByDescending(p => p.DistanceTo(origin)).First() - origin;
            var xVec = (far - normal * far.DotProduct(normal)).Normalize();
            return new Plane(origin, normal, xVec);
        }

        /// <summary>Tessellated points along the loop, each joint once.</summary>
        internal List<XYZ> Points()
        {
            var pts = new List<XYZ>();
            foreach (var c in _curves)
                pts.AddRange(pts.Count == 0 ? c.Tessellate() : c.Tessellate().Skip(1));
            if (pts.Count > 1 && !IsOpen()) pts.RemoveAt(pts.Count - 1);
            return pts;
        }

        /// <summary>Vector area of the loop (closed by a chord when open): exact for lines and arcs.</summary>
        internal XYZ VectorArea()
        {
            var sum = XYZ.Zero;
            foreach (var c in _curves) sum += c.AreaMoment();
            if (_curves.Count > 0)
                sum += _curves[_curves.Count - 1].GetEndPoint(1).CrossProduct(_curves[0].GetEndPoint(0)) / 2;
            return sum;
        }

        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveArray : IEnumerable
    {
        private readonly List<Curve> _curves = new List<Curve>();

        public void Append(Curve curve) => _curves.Add(curve);

        public int Size => _curves.Count;

        public Curve this[int index] => _curves[index];

        public IEnumerator GetEnumerator() => _curves.GetEnumerator();
    }
}
