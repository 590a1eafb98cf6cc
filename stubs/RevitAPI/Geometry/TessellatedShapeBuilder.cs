// Stand-in for Revit's API (TessellatedShapeBuilder and its face, target, fallback and result
// types), written from the add-in's callers. Faces whose edges all pair up with opposite
// direction close into a Solid (volume by the divergence theorem); otherwise the faces become a
// Mesh when the target or fallback allows it, and nothing when it does not.
using System;
using System.Collections.Generic;
using System.Linq;
using RevitExceptions = Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
    public enum TessellatedShapeBuilderTarget
    {
        AnyGeometry,
        Solid,
        Mesh,
    }

    /// <summary>
    /// Revit's enum also has Salvage, which this stub leaves out.
    /// </summary>
    public enum TessellatedShapeBuilderFallback
    {
        Mesh,
        Abort,
    }

    public class TessellatedFace
    {
        /// <summary>
        /// materialId is dropped in this stub, while Revit keeps it as the face's material.
        /// </summary>
        public TessellatedFace(IList<XYZ> outerLoopVertices, ElementId materialId)
        {
            if (outerLoopVertices == null) throw new RevitExceptions.ArgumentNullException("outerLoopVertices is null.");
            Vertices = outerLoopVertices.ToList();
        }

        internal List<XYZ> Vertices { get; }
    }

    public class TessellatedShapeBuilderResult
    {
        private readonly List<GeometryObject> _objects;

        internal TessellatedShapeBuilderResult(List<GeometryObject> objects) { _objects = objects; }

        public IList<GeometryObject> GetGeometricalObjects() => _objects;
    }

    public class TessellatedShapeBuilder
    {
        private readonly List<List<TessellatedFace>> _faceSets = new List<List<TessellatedFace>>();
        private List<TessellatedFace> _open;
        private TessellatedShapeBuilderResult _result;

        public TessellatedShapeBuilderTarget Target { get; set; } = TessellatedShapeBuilderTarget.AnyGeometry;
        public TessellatedShapeBuilderFallback Fallback { get; set; } = TessellatedShapeBuilderFallback.Mesh;

        /// <summary>
        /// isSolid is ignored in this stub, which judges closure from the edges in Build; Revit
        /// takes it as whether the set should enclose a volume.
        /// </summary>
        public void OpenConnectedFaceSet(bool isSolid)
        {
            if (_open != null) throw new RevitExceptions.InvalidOperationException("A face set is already open.");
            _open = new List<TessellatedFace>();
        }

        public void AddFace(TessellatedFace face)
        {
            if (_open == null) throw new RevitExceptions.InvalidOperationException("No face set is open.");
            _open.Add(face);
        }

        public void CloseConnectedFaceSet()
        {
            if (_open == null) throw new RevitExceptions.InvalidOperationException("No face set is open.");
            _faceSets.Add(_open);
            _open = null;
        }

        public void Build()
        {
            if (_open != null) throw new RevitExceptions.InvalidOperationException("A face set is still open.");
            var faces = _faceSets.SelectMany(s => s).Where(f => f.Vertices.Count >= 3).ToList();
            var objects = new List<GeometryObject>();
            if (faces.Count > 0)
            {
                var closed = faces.Count == _faceSets.Sum(s => s.Count) && _faceSets.All(s => IsClosed(s));
                if (closed && Target != TessellatedShapeBuilderTarget.Mesh)
                    objects.Add(new Solid(faces.SelectMany(f => f.Vertices), Math.Abs(faces.Sum(SignedVolume))));
                else if (Target != TessellatedShapeBuilderTarget.Solid || Fallback == TessellatedShapeBuilderFallback.Mesh)
                    objects.Add(new Mesh(faces.SelectMany(Triangles).ToList()));
            }
            _result = new TessellatedShapeBuilderResult(objects);
        }

        public TessellatedShapeBuilderResult GetBuildResult() =>
            _result ?? throw new RevitExceptions.InvalidOperationException("Build has not been called.");

        private static IEnumerable<XYZ> Triangles(TessellatedFace face)
        {
            var v = face.Vertices;
            for (var k = 1; k < v.Count - 1; k++)
            {
                yield return v[0];
                yield return v[k];
                yield return v[k + 1];
            }
        }

        private static double SignedVolume(TessellatedFace face)
        {
            var v = face.Vertices;
            double sum = 0;
            for (var k = 1; k < v.Count - 1; k++)
                sum += v[0].DotProduct(v[k].CrossProduct(v[k + 1]));
            return sum / 6;
        }

        /// <summary>Every directed edge is met once by the same edge running the other way.</summary>
        private static bool IsClosed(List<TessellatedFace> faces)
        {
            var ids = new VertexIndex();
            var edges = new Dictionary<(int, int), int>();
            foreach (var f in faces)
                for (var k = 0; k < f.Vertices.Count; k++)
                {
                    var edge = (ids.Of(f.Vertices[k]), ids.Of(f.Vertices[(k + 1) % f.Vertices.Count]));
                    edges[edge] = edges.TryGetValue(edge, out var n) ? n + 1 : 1;
                }
            return edges.Count > 0 && edges.All(e => e.Value == 1 && edges.TryGetValue((e.Key.Item2, e.Key.Item1), out var back) && back == 1);
        }

        /// <summary>Numbers points, merging those within the vertex tolerance.</summary>
        private sealed class VertexIndex
        {
            private readonly Dictionary<(long, long, long), List<(XYZ Point, int Id)>> _cells =
                new Dictionary<(long, long, long), List<(XYZ, int)>>();
            private int _next;

            public int Of(XYZ p)
            {
                const double size = GeometryTolerance.Vertex;
                var (cx, cy, cz) = ((long)Math.Floor(p.X / size), (long)Math.Floor(p.Y / size), (long)Math.Floor(p.Z / size));
                for (var dx = -1; dx <= 1; dx++)
                    for (var dy = -1; dy <= 1; dy++)
                        for (var dz = -1; dz <= 1; dz++)
                            if (_cells.TryGetValue((cx + dx, cy + dy, cz + dz), out var list))
                                foreach (var (point, id) in list)
                                    if (point.IsAlmostEqualTo(p, size)) return id;
                var key = (cx, cy, cz);
                if (!_cells.TryGetValue(key, out var cell)) _cells[key] = cell = new List<(XYZ, int)>();
                cell.Add((p, _next));
                return _next++;
            }
        }
    }
}
