using brabedex.Models.CubsModel.CubsObject.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace brabedex.Models.CubsModel.CubsObject
{
    /// <summary>
    /// One element of a CUBS model. Type and Nature together pick its mapping entry.
    /// </summary>
    public class CubsObject
    {
        private const string DynamicFacetsPrefix = "dynamicFacets.";

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("nature")]
        public string Nature { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("geometry")]
        public GeometryFacet Geometry { get; set; }

        /// <summary>
        /// Aggregated facets; a mix of {"value": ...} entries (placement, material) and plain
        /// values (type, unitName).
        /// </summary>
        [JsonProperty("dynamicFacets")]
        public JObject DynamicFacets { get; set; }

        /// <summary>
        /// Raw facets keyed by their schema name, e.g. "arc:Placement" or "dsl:SpatialNode".
        /// </summary>
        [JsonProperty("facets")]
        public object Facets { get; set; }

        /// <summary>
        /// Criteria payload of criteria objects and legacy zones. It is read both by key and as
        /// a member (PathType), so it stays dynamic.
        /// </summary>
        [JsonProperty("criteria")]
        public dynamic Criteria { get; set; }

        /// <summary>
        /// Any value here marks the element as a prototype, which the mapper skips.
        /// </summary>
        [JsonProperty("prototype")]
        public object Prototype { get; set; }

        [JsonProperty("occurence")]
        public JObject Occurence { get; set; }

        [JsonProperty("proxy")]
        public ProxyFacet Proxy { get; set; }

        /// <summary>
        /// Reads a dot path from the element's own JSON, e.g.
        /// "dynamicFacets.material.value.productType". A missing path gives null.
        /// </summary>
        public JToken GetFacetValue(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            if (path.StartsWith(DynamicFacetsPrefix, StringComparison.Ordinal))
                return DynamicFacets?.SelectToken(path.Substring(DynamicFacetsPrefix.Length));

            return JObject.FromObject(this).SelectToken(path);
        }
    }

    /// <summary>
    /// Links a site element (a building) to the models solved for it.
    /// </summary>
    public class ProxyFacet
    {
        [JsonProperty("proxyInfo")]
        public List<ProxyInfo> ProxyInfo { get; set; }
    }

    public class ProxyInfo
    {
        [JsonProperty("modelId")]
        public Guid ModelId { get; set; }
    }
}
