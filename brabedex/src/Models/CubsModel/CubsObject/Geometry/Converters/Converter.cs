/*
 * Three read-only Json.NET converters build geometry objects from JSON. PolylineConverter accepts
 * only a JSON array and passes its text to Polyline.FromJson. TGeometryConverter and
 * UGeometryConverter read an object whose "type" field is a GeometryType and whose "value" field
 * holds the payload. The type picks the concrete class that the payload is deserialized into, and
 * the result is stored with the type on the wrapper. UGeometryConverter also returns null when
 * "value" is absent and copies the optional style, unit and angleUnit fields. Because CanWrite is
 * false, Json.NET never calls these WriteJson methods and serializes these types with its default
 * logic.
 */
namespace brabedex.Models.CubsModel.CubsObject.Geometry.Converters
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class PolylineConverter : JsonConverter
    {
        public override bool CanConvert(System.Type t) => t == typeof(Polyline);
        /// <summary>
        /// The converter has no fields, so one shared instance can be reused by every serializer.
        /// </summary>
        public static readonly PolylineConverter Singleton = new PolylineConverter();

        // Set this to false as we are not implementing custom WriteJson logic
        public override bool CanWrite
        {
            get { return false; }
        }
        public override object ReadJson(JsonReader reader, System.Type t, object existingValue, JsonSerializer serializer)
        {
            JToken tok = JToken.Load(reader);
            // Comparing the enum's name matches only JTokenType.Array; an object, a string or a
            // JSON null falls through to the exception.
            if (tok.Type.ToString() == "Array")
            {
                // The loaded array is turned back into JSON text and parsed again by
                // Polyline.FromJson, so the reader's settings do not reach that parse.
                return Polyline.FromJson(tok.ToString());
            }
            throw new System.Exception("Cannot marshal type Polyline");
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            // This is reached only if called directly, since CanWrite tells the serializer to skip
            // it.
            throw new System.Exception("Cannot marshal type Polyline");
        }
    }

    public class TGeometryConverter : JsonConverter
    {
        public override bool CanConvert(System.Type t) => t == typeof(TGeometry);
        public static readonly TGeometryConverter Singleton = new TGeometryConverter();

        /// <summary>
        /// Set this to false as we are not implementing custom WriteJson logic
        /// </summary>
        /// <value>false</value>
        public override bool CanWrite
        {
            get { return false; }
        }
        public override object ReadJson(JsonReader reader, System.Type t, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            // If the "type" key is absent, the indexer yields null and this call throws a
            // NullReferenceException before any payload is read.
            var type = jsonObject["type"].ToObject<GeometryType>();

            // Type is set before the payload is read, so the wrapper always records the
            // discriminator, even for cases that leave Value unset.
            var result = new TGeometry { Type = type };
            switch (type)
            {
                case GeometryType.ExtrudedSpine2d:
                    // ToObject is called without the incoming serializer, so each payload is read
                    // with default settings rather than those of the outer serializer.
                    result.Value = jsonObject["value"].ToObject<ExtrudedSpine2d>();
                    break;
                case GeometryType.Extrusion2d:
                    result.Value = jsonObject["value"].ToObject<Extrusion2d>();
                    break;
                case GeometryType.FacetedBrep:
                    result.Value = jsonObject["value"].ToObject<FacetedBrep>();
                    break;
                // Both 2d and 3d polylines share the Polyline class; the dimension is kept only in
                // the Type field.
                case GeometryType.Polyline2d:
                    result.Value = jsonObject["value"].ToObject<Polyline>();
                    break;
                case GeometryType.Polyline3d:
                    result.Value = jsonObject["value"].ToObject<Polyline>();
                    break;
                case GeometryType.Wireframe:
                    result.Value = jsonObject["value"].ToObject<Wireframe>();
                    break;
                case GeometryType.GeometryCollection:
                    result.Value = jsonObject["value"].ToObject<GeometryCollection>();
                    break;
                case GeometryType.CompositeCurve:
                    // When the value is not an array, no curve is built and the wrapper is
                    // returned with Value left at its default.
                    if (jsonObject["value"].Type.ToString() == "Array")
                    {
                        CompositeCurve curve = new CompositeCurve();
                        foreach (var item in jsonObject["value"])
                        {
                            // Each element must itself be a type/value object; it becomes one
                            // segment, appended in array order.
                            TGeometry value = item.ToObject<TGeometry>();
                            curve.Add(value);
                        }
                        result.Value = curve;
                    }
                    break;
                case GeometryType.Arc2d:
                    result.Value = jsonObject["value"].ToObject<Arc2d>();
                    break;
                case GeometryType.Extrusion:
                    result.Value = jsonObject["value"].ToObject<Extrusion>();
                    break;
                case GeometryType.Extrusion3dAlongPolyline:
                    result.Value = jsonObject["value"].ToObject<Extrusion3dAlongPolyline>();
                    break;
                case GeometryType.Rectangle2d:
                    result.Value = jsonObject["value"].ToObject<Rectangle2d>();
                    break;
                case GeometryType.SweptDisk:
                    result.Value = jsonObject["value"].ToObject<SweptDisk>();
                    break;
                case GeometryType.ExtrudedBranchedSpine2d:
                    result.Value = jsonObject["value"].ToObject<ExtrudedBranchedSpine2d>();
                    break;

                default:
                    // Only GeometryType values without a case above reach here, for example a
                    // number that maps to no case.
                    throw new JsonSerializationException($"Unknown geometry type: {type}");
            }
            return result;
        }
        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            // Unreachable through the serializer, because CanWrite is false.
            throw new System.Exception("Cannot marshal type " + "PrimaryGeometryType");
        }
    }

    public class UGeometryConverter : JsonConverter
    {
        public override bool CanConvert(System.Type t) => t == typeof(UGeometry);
        public static readonly UGeometryConverter Singleton = new UGeometryConverter();

        /// <summary>
        /// Set this to false as we are not implementing custom WriteJson logic
        /// </summary>
        /// <value>false</value>
        public override bool CanWrite
        {
            get { return false; }
        }
        public override object ReadJson(JsonReader reader, System.Type t, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            // The type is read before the presence check, so a missing "type" key throws even when
            // "value" is also missing.
            var type = jsonObject["type"].ToObject<GeometryType>();

            // Only an absent key gives C# null here; an explicit "value": null is a JSON null
            // token and continues into the switch.
            if (jsonObject["value"] == null){
                return null;
            }

            // Unlike TGeometry, this wrapper also carries style, unit and angle unit, which are
            // filled in after the payload.
            var result = new UGeometry { Type = type };
            switch (type)
            {
                case GeometryType.ExtrudedSpine2d:
                    result.Value = jsonObject["value"].ToObject<ExtrudedSpine2d>();
                    break;
                case GeometryType.Extrusion2d:
                    result.Value = jsonObject["value"].ToObject<Extrusion2d>();
                    break;
                case GeometryType.FacetedBrep:
                    result.Value = jsonObject["value"].ToObject<FacetedBrep>();
                    break;
                case GeometryType.Polyline2d:
                    result.Value = jsonObject["value"].ToObject<Polyline>();
                    break;
                case GeometryType.Polyline3d:
                    result.Value = jsonObject["value"].ToObject<Polyline>();
                    break;
                case GeometryType.Wireframe:
                    result.Value = jsonObject["value"].ToObject<Wireframe>();
                    break;
                case GeometryType.GeometryCollection:
                    result.Value = jsonObject["value"].ToObject<GeometryCollection>();
                    break;
                case GeometryType.Arc2d:
                    result.Value = jsonObject["value"].ToObject<Arc2d>();
                    break;
                case GeometryType.Extrusion:
                    result.Value = jsonObject["value"].ToObject<Extrusion>();
                    break;
                case GeometryType.Extrusion3dAlongPolyline:
                    result.Value = jsonObject["value"].ToObject<Extrusion3dAlongPolyline>();
                    break;
                case GeometryType.Rectangle2d:
                    result.Value = jsonObject["value"].ToObject<Rectangle2d>();
                    break;
                case GeometryType.CompositeCurve:
                    // As in TGeometryConverter, each array element is read as a TGeometry, so
                    // nested curve segments never carry their own style or unit.
                    if (jsonObject["value"].Type.ToString() == "Array")
                    {
                        CompositeCurve curve = new CompositeCurve();
                        foreach (var item in jsonObject["value"])
                        {
                            TGeometry value = item.ToObject<TGeometry>();
                            curve.Add(value);
                        }
                        result.Value = curve;
                    }
                    break;
                case GeometryType.SweptDisk:
                    result.Value = jsonObject["value"].ToObject<SweptDisk>();
                    break;
                case GeometryType.ExtrudedBranchedSpine2d:
                    result.Value = jsonObject["value"].ToObject<ExtrudedBranchedSpine2d>();
                    break;

                default:
                    throw new JsonSerializationException($"Unknown geometry type: {type}");
            }

            JToken style;
            // Each of the three optional keys is matched by exact name; a missing key leaves the
            // matching property at its default.
            if (jsonObject.TryGetValue("style", out style))
            {
                result.Style = style.ToObject<Style>();
            }
            JToken unit;
            if (jsonObject.TryGetValue("unit", out unit))
            {
                result.Unit = unit.ToObject<Unit>();
            }
            JToken angleUnit;
            if (jsonObject.TryGetValue("angleUnit", out angleUnit))
            {
                // The angle unit is kept as the token's text and not converted to a typed value; a
                // plain JSON string is stored without its quotes.
                result.AngleUnit = angleUnit.ToString();
            }

            return result;
        }
        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            throw new System.Exception("Cannot marshal type " + "PrimaryGeometryType");
        }

    }

}
