using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace brabedex.Models.Mapper
{
    /// <summary>
    /// Copies one CUBS facet, or a fixed value when OverrideFromProperty is set, into one Revit
    /// parameter.
    /// </summary>
    public class PropertyMap
    {
        /// <summary>
        /// A new, blank map on every read, since editors change it in place.
        /// </summary>
        public static PropertyMap Empty => new PropertyMap
        {
            FromProperty = new CubsPropertyConfig(),
            ToProperty = new RevitPropertyConfig()
        };

        [JsonProperty("overrideFromProperty")]
        public bool OverrideFromProperty { get; set; }

        [JsonProperty("fromProperty")]
        public CubsPropertyConfig FromProperty { get; set; }

        [JsonProperty("toProperty")]
        public RevitPropertyConfig ToProperty { get; set; }
    }

    public class CubsPropertyConfig
    {
        /// <summary>
        /// Dot path from the element's JSON, e.g. "dynamicFacets.material.value.productType".
        /// </summary>
        [JsonProperty("facet")]
        public string Facet { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        /// <summary>
        /// A JSON null is skipped on read, so it stays null here rather than a null token.
        /// </summary>
        [JsonProperty("valueOverride", NullValueHandling = NullValueHandling.Ignore)]
        public JToken ValueOverride { get; set; }
    }

    public class RevitPropertyConfig
    {
        /// <summary>
        /// Name of the Revit parameter; it is created as a shared parameter when missing.
        /// </summary>
        [JsonProperty("property")]
        public string Property { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        /// <summary>
        /// A JSON null is skipped on read, so it stays null here rather than a null token.
        /// </summary>
        [JsonProperty("valueOverride", NullValueHandling = NullValueHandling.Ignore)]
        public JToken ValueOverride { get; set; }
    }
}
