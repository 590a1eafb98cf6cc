/*
 * Defines the JSON model for geometry. Enums name the geometry kinds, sweep directions and units,
 * and a wireframe is built from nodes, edges and faces that point to each other by string ids.
 * TGeometry and UGeometry pair a GeometryType tag with an ICubsGeometry value, and UGeometry adds
 * a unit and a style. A facet holds one primary geometry plus an optional section profile and edge
 * set. Each of the two wrappers names its own converter class for reading and writing JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using brabedex.Models.CubsModel.CubsObject.Interfaces;
using System.Collections.Generic;
using System.Numerics;

namespace brabedex.Models.CubsModel.CubsObject.Geometry
{
    /// <summary>
    /// Members take implicit values 0 to 15 in declaration order, so inserting or reordering
    /// members changes the numeric form of any stored type.
    /// </summary>
    public enum GeometryType
    {
        ExtrudedSpine2d,
        Extrusion2d,
        FacetedBrep,
        Polyline,
        Polyline2d,
        Polyline3d,
        Rectangle2d,
        Wireframe,
        GeometryCollection,
        Arc2d,
        Extrusion,
        Extrusion3dAlongPolyline,
        CompositeCurve,
        SweptDisk,
        BranchedSpine2d,
        ExtrudedBranchedSpine2d
    }

    public enum SweepDirection
    {
        AntiClockwise,
        Clockwise
    }

    public enum Unit
    {
        Degrees,
        Meter,
        Meters,
        Millimeter
    }

    /// <summary>
    /// The endpoints are string ids, not Node references, so the edge itself carries no
    /// coordinates.
    /// </summary>
    public class Edge
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("startId")]
        public string StartId { get; set; }

        [JsonProperty("endId")]
        public string EndId { get; set; }

        [JsonProperty("isSupport")]
        public bool IsSupport { get; set; }

        [JsonProperty("isBeam")]
        public bool IsBeam { get; set; }
    }

    public class Face
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("edgeIds")]
        public List<string> EdgeIds { get; set; }
    }

    /// <summary>
    /// Edges and LinearSectionProfile are left out of the output when null. Version and Primary are
    /// always written, and an unset Version is written as 0.
    /// </summary>
    public class GeometryFacet
    {
        [JsonProperty("edges", NullValueHandling = NullValueHandling.Ignore)]
        public MepEdge[] Edges { get; set; }

        [JsonProperty("linearSectionProfile", NullValueHandling = NullValueHandling.Ignore)]
        public UGeometry LinearSectionProfile { get; set; }

        [JsonProperty("version")]
        public long Version { get; set; }

        [JsonProperty("primary")]
        public UGeometry Primary { get; set; }
    }

    public class Node
    {
        [JsonProperty("isSupport")]
        public bool IsSupport { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("position")]
        public Vector3 Position { get; set; }
    }

    public class Style : IStyle
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public StyleValue Value { get; set; }
    }

    public class StyleValue : IStyleValue
    {
        [JsonProperty("opacity")]
        public double Opacity { get; set; }

        [JsonProperty("color")]
        public List<double> Color { get; set; }
    }

    /// <summary>
    /// Value is typed by an interface, and the default serializer cannot construct an interface, so
    /// reading depends on the attached converter, which has the Type tag available to choose a
    /// concrete class.
    /// </summary>
    [JsonConverter(typeof(Converters.TGeometryConverter))]
    public class TGeometry : ITypedItem<GeometryType>, IValueItem<ICubsGeometry>
    {
        [JsonProperty("type")]
        public GeometryType Type { get; set; }
        
        [JsonProperty("value")]
        public ICubsGeometry Value { get; set; }
    }

    [JsonConverter(typeof(Converters.UGeometryConverter))]
    public class UGeometry : TGeometry, IUnitItem, IStyledItem
    {
        /// <summary>
        /// Unit is a non-nullable enum, so the Ignore setting never drops it. An unset Unit holds
        /// Degrees (value 0) rather than being absent.
        /// </summary>
        [JsonProperty("unit", NullValueHandling = NullValueHandling.Ignore)]
        public Unit Unit { get; set; }

        [JsonProperty("style", NullValueHandling = NullValueHandling.Ignore)]
        public IStyle Style { get; set; }

        [JsonProperty("angleUnit", NullValueHandling = NullValueHandling.Ignore)]
        public string AngleUnit { get; set; }
    }

    /// <summary>
    /// Stores geometry as a graph in three separate lists. Any list stays null when the JSON lacks
    /// that key.
    /// </summary>
    public class Wireframe : CubsGeometry
    {
        [JsonProperty("faces")]
        public List<Face> Faces { get; set; }

        [JsonProperty("edges")]
        public List<Edge> Edges { get; set; }

        [JsonProperty("nodes")]
        public List<Node> Nodes { get; set; }
    }
}
