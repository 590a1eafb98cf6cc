/*
 * One link in the model graph. CubsModel reads SourceId as the parent and TargetId as the child,
 * and matches Type against names such as "isDecomposedBy" and "contains". DynamicFacets stays as
 * raw JSON so that placement methods can read its "placement.value" entry. The Ignore setting
 * skips a JSON null when reading and leaves the property out when it is null on writing.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace brabedex.Dtos
{
    public class Relationship
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("nature")]
        public string Nature { get; set; }

        [JsonProperty("domains")]
        public List<object> Domains { get; set; }

        [JsonProperty("version")]
        public long Version { get; set; }

        [JsonProperty("parentId")]
        public object ParentId { get; set; }

        [JsonProperty("facets")]
        public object Facets { get; set; }

        [JsonProperty("sourceId")]
        public Guid SourceId { get; set; }

        [JsonProperty("targetId")]
        public Guid TargetId { get; set; }

        [JsonProperty("dynamicFacets", NullValueHandling = NullValueHandling.Ignore)]
        public JObject DynamicFacets { get; set; }
    }
}
