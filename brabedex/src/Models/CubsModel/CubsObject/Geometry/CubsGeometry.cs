using Newtonsoft.Json;
using brabedex.Models.CubsModel.CubsObject.Interfaces;
using System.Collections.Generic;
using System.Numerics;

namespace brabedex.Models.CubsModel.CubsObject.Geometry
{
    /// <summary>
    /// Base of the geometry values held in TGeometry.Value. All lengths are in the unit of the
    /// enclosing UGeometry.
    /// </summary>
    public abstract class CubsGeometry : ICubsGeometry
    {
    }

    /// <summary>
    /// A closed polygon profile. The loop may or may not repeat its first point at the end.
    /// </summary>
    public class PolygonProfile
    {
        [JsonProperty("outerLoop")]
        public List<Vector3> OuterLoop { get; set; }
    }

    /// <summary>
    /// A profile bounded by curves, e.g. a CompositeCurve of Arc2d segments.
    /// </summary>
    public class CurveProfile
    {
        [JsonProperty("outerLoop")]
        public TGeometry OuterLoop { get; set; }
    }

    /// <summary>
    /// A centre line with a width; the outline runs Width / 2 to either side of it.
    /// </summary>
    public class ExtSpine2dProfile
    {
        [JsonProperty("points")]
        public List<Vector3> Points { get; set; }

        [JsonProperty("width")]
        public double Width { get; set; }
    }

    public class ExtrudedSpine2d : CubsGeometry
    {
        [JsonProperty("profile")]
        public ExtSpine2dProfile Profile { get; set; }

        [JsonProperty("depth")]
        public double Depth { get; set; }
    }

    public class Extrusion2d : CubsGeometry
    {
        [JsonProperty("profile")]
        public PolygonProfile Profile { get; set; }

        [JsonProperty("depth")]
        public double Depth { get; set; }
    }

    public class Extrusion3dAlongPolyline : CubsGeometry
    {
        [JsonProperty("profile")]
        public PolygonProfile Profile { get; set; }

        [JsonProperty("depth")]
        public double Depth { get; set; }

        [JsonProperty("extrusionPath")]
        public List<Vector3> ExtrusionPath { get; set; }
    }

    public class Extrusion : CubsGeometry
    {
        [JsonProperty("profile")]
        public CurveProfile Profile { get; set; }

        [JsonProperty("depth")]
        public double Depth { get; set; }
    }

    public class BrepLoop
    {
        [JsonProperty("points")]
        public List<Vector3> Points { get; set; }
    }

    public class BrepFace
    {
        [JsonProperty("outerLoop")]
        public BrepLoop OuterLoop { get; set; }

        [JsonProperty("innerLoops")]
        public List<BrepLoop> InnerLoops { get; set; }
    }

    public class FacetedBrep : CubsGeometry
    {
        [JsonProperty("faces")]
        public List<BrepFace> Faces { get; set; }
    }

    /// <summary>
    /// Read from a bare JSON array of points (Polyline2d and Polyline3d).
    /// </summary>
    [JsonConverter(typeof(Converters.PolylineConverter))]
    public class Polyline : CubsGeometry
    {
        public List<Vector3> Points { get; set; }

        /// <summary>
        /// Reads the points straight from the array text, so the Polyline converter is not
        /// entered again.
        /// </summary>
        public static Polyline FromJson(string json)
        {
            return new Polyline { Points = JsonConvert.DeserializeObject<List<Vector3>>(json) };
        }
    }

    /// <summary>
    /// Each template is drawn once per placement listed under the same key in Instances.
    /// </summary>
    public class GeometryCollection : CubsGeometry
    {
        [JsonProperty("templates")]
        public Dictionary<string, TGeometry> Templates { get; set; }

        [JsonProperty("instances")]
        public Dictionary<string, List<Primitives.Transform>> Instances { get; set; }
    }

    /// <summary>
    /// Curve segments joined end to end. It is read item by item by the TGeometry converters.
    /// </summary>
    public class CompositeCurve : List<TGeometry>, ICubsGeometry
    {
    }

    /// <summary>
    /// Angles are in degrees.
    /// </summary>
    public class Arc2d : CubsGeometry
    {
        [JsonProperty("centerPoint")]
        public Vector3 CenterPoint { get; set; }

        [JsonProperty("radius")]
        public double Radius { get; set; }

        [JsonProperty("startAngle")]
        public double StartAngle { get; set; }

        [JsonProperty("endAngle")]
        public double EndAngle { get; set; }
    }

    /// <summary>
    /// A disk of Radius swept along the Directrix curve.
    /// </summary>
    public class SweptDisk : CubsGeometry
    {
        [JsonProperty("radius")]
        public double Radius { get; set; }

        [JsonProperty("directrix")]
        public TGeometry Directrix { get; set; }
    }

    public class Rectangle2d : CubsGeometry
    {
    }

    public class ExtrudedBranchedSpine2d : CubsGeometry
    {
    }

    /// <summary>
    /// An edge of an MEP network.
    /// </summary>
    public class MepEdge
    {
    }
}
