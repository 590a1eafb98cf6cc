/*
 * Request body for listing projects: filter key/value lists, a sort string and paging. Default
 * builds the standard query, and the ToJson extension writes any payload with the same settings
 * that FromJson reads with. Because ToJson is an extension method on ProjectPayload, callers write
 * payload.ToJson().
 */
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace brabedex.Models.Project;

public class ProjectPayload
{
    [JsonProperty("filters")]
    public List<Filter> Filters { get; set; }

    [JsonProperty("sort")]
    public string Sort { get; set; }

    [JsonProperty("page")]
    public int Page { get; set; }

    [JsonProperty("perPage")]
    public int PerPage { get; set; }

    public static ProjectPayload FromJson(string json) => JsonConvert.DeserializeObject<ProjectPayload>(json, ProjectPayloadConverter.Settings);

    /// <summary>
    /// Returns the first page of 20 projects sorted by "updated desc". The type and typology
    /// filters carry fixed values. A null owner gives an empty value list for the owner filter, and
    /// the name filter always starts empty.
    /// </summary>
    public static ProjectPayload Default(string owner = null)
    {
        return new ProjectPayload
        {
            Filters = new List<Filter>
                {
                    new Filter
                    {
                        // All four filters are always present, even those whose Values list is
                        // empty.
                        Key = "type",
                        Values = new List<string> { "private", "shared" }
                    },
                    new Filter
                    {
                        Key = "owner",
                        Values = owner == null ? new List<string>() : new List<string> { owner }
                    },
                    new Filter
                    {
                        Key = "typology",
                        Values = new List<string> { "Industrial", "Residential" }
                    },
                    new Filter
                    {
                        Key = "name",
                        Values = new List<string>()
                    }
                },
            Sort = "updated desc",
            Page = 1,
            PerPage = 20,
        };
    }
}

public class Filter
{
    [JsonProperty("key")]
    public string Key { get; set; }

    [JsonProperty("values")]
    public List<string> Values { get; set; }
}

public static class Serialize
{
    public static string ToJson(this ProjectPayload self) => JsonConvert.SerializeObject(self, ProjectPayloadConverter.Settings);
}

internal static class ProjectPayloadConverter
{
    /// <summary>
    /// Same settings as the project Converter: metadata-like properties are read as data, and dates
    /// are parsed by the ISO converter, with UTC assumed when the string has no offset.
    /// </summary>
    public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
    {
        MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
        DateParseHandling = DateParseHandling.None,
        Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal },
            },
    };
}
