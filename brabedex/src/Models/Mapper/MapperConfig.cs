using Newtonsoft.Json;
using System.Collections.Generic;

namespace brabedex.Models.Mapper
{
    /// <summary>
    /// Mapping from one system's types to another's, e.g. "cubs" to "revit". The constructor's
    /// parameter names match the JSON keys, so the same JSON is read back that is written.
    /// </summary>
    public class MapperConfig
    {
        public MapperConfig(string from, string to, List<MapItem> mappingItems)
        {
            From = from;
            To = to;
            MappingItems = mappingItems;
        }

        [JsonProperty("from")]
        public string From { get; set; }

        [JsonProperty("to")]
        public string To { get; set; }

        [JsonProperty("mappingItems")]
        public List<MapItem> MappingItems { get; set; }
    }

    /// <summary>
    /// Maps one CUBS (Type, Nature) pair to a Revit category, with the parameters to fill.
    /// </summary>
    public class MapItem
    {
        /// <summary>
        /// A new, blank item on every read, since editors change it in place.
        /// </summary>
        public static MapItem Empty => new MapItem
        {
            FromType = new CubsTypeConfig(),
            ToType = new RevitTypeConfig()
        };

        [JsonProperty("fromType")]
        public CubsTypeConfig FromType { get; set; }

        [JsonProperty("toType")]
        public RevitTypeConfig ToType { get; set; }

        /// <summary>
        /// Empty, not null, when the JSON has no "properties".
        /// </summary>
        [JsonProperty("properties")]
        public List<PropertyMap> Properties { get; set; } = new List<PropertyMap>();
    }

    public class CubsTypeConfig
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("nature")]
        public string Nature { get; set; }

        [JsonProperty("productType")]
        public string ProductType { get; set; }
    }

    public class RevitTypeConfig
    {
        /// <summary>
        /// A category's display name as the document reports it, e.g. "Walls".
        /// </summary>
        [JsonProperty("revitCategory")]
        public string RevitCategory { get; set; }
    }
}
