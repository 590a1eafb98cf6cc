/*
 * Describes a project record with its contributors, organisations and baseline scenario. FromJson
 * reads it with Converter.Settings. On each class here the ItemNullValueHandling.Ignore setting
 * leaves null-valued properties out of the JSON when serializing.
 */
using System;
using Newtonsoft.Json;

namespace brabedex.Models.Project
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Project
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("workflowStage")]
        public string WorkflowStage { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("typology")]
        public string Typology { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("contributors")]
        public Contributor[] Contributors { get; set; }

        [JsonProperty("organisations")]
        public Organisation[] Organisations { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        /// <summary>
        /// A jagged array: each inner array is one list of numbers, and the inner arrays may differ
        /// in length.
        /// </summary>
        [JsonProperty("coordinates")]
        public double[][] Coordinates { get; set; }

        [JsonProperty("unitSystem")]
        public long UnitSystem { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// A plain string, unlike the Metadata paging class in the same namespace.
        /// </summary>
        [JsonProperty("metadata")]
        public string Metadata { get; set; }

        [JsonProperty("metrics")]
        public object Metrics { get; set; }

        [JsonProperty("siteWorldCoordinates")]
        public object SiteWorldCoordinates { get; set; }

        [JsonProperty("summary")]
        public object Summary { get; set; }

        [JsonProperty("dynamicFacets")]
        public object DynamicFacets { get; set; }

        [JsonProperty("created")]
        public DateTimeOffset Created { get; set; }

        [JsonProperty("updated")]
        public DateTimeOffset Updated { get; set; }

        [JsonProperty("updatedBy")]
        public string UpdatedBy { get; set; }

        [JsonProperty("workflowStageInstanceId")]
        public Guid WorkflowStageInstanceId { get; set; }

        [JsonProperty("baselineScenario")]
        public BaselineScenario BaselineScenario { get; set; }

        [JsonProperty("workgroupCode")]
        public object WorkgroupCode { get; set; }

        [JsonProperty("lastAccessedDate")]
        public object LastAccessedDate { get; set; }

        [JsonProperty("workHours")]
        public object WorkHours { get; set; }

        [JsonProperty("isSampleProject")]
        public bool IsSampleProject { get; set; }

        /// <summary>
        /// Deserializes through Converter.Settings, so dates go through the IsoDateTimeConverter
        /// configured there.
        /// </summary>
        public static Project FromJson(string json) => JsonConvert.DeserializeObject<Project>(json, Converter.Settings);
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class BaselineScenario
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("snapshot")]
        public string Snapshot { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Contributor
    {
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Organisation
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
    internal static class Converter
    {
        /// <summary>
        /// Shared settings for project JSON. With MetadataPropertyHandling.Ignore, properties such
        /// as "$id" or "$type" are read as ordinary data. DateParseHandling.None keeps date strings
        /// as strings in the reader, so the converter below does the parsing.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new Newtonsoft.Json.Converters.IsoDateTimeConverter
                {
                    // A date string without an offset is taken as UTC rather than local time.
                    DateTimeStyles = System.Globalization.DateTimeStyles.AssumeUniversal
                },
            },
        };
    }
}
