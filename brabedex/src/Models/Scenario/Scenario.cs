/*
 * A scenario record that belongs to a project through ProjectId. ModelId is nullable, so a
 * scenario can be read when the JSON gives no model id. These properties are serialized under the
 * JSON names in their attributes.
 */
using System;
using Newtonsoft.Json;

namespace brabedex.Models.Scenario;
public class Scenario
{
    /// <summary>
    /// JsonIgnore overrides JsonProperty, so "config" is never read from or written to JSON and
    /// Config keeps whatever value code assigns.
    /// </summary>
    [JsonProperty("config")]
    [JsonIgnore]
    public object Config { get; set; }

    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("baseline")]
    public bool Baseline { get; set; }

    [JsonProperty("phase")]
    public long Phase { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("projectId")]
    public Guid ProjectId { get; set; }

    [JsonProperty("modelId")]
    public Guid? ModelId { get; set; }

    [JsonProperty("isActive")]
    public bool IsActive { get; set; }

    [JsonProperty("dynamicFacets")]
    public object DynamicFacets { get; set; }

    [JsonProperty("snapshot")]
    public string Snapshot { get; set; }

    [JsonProperty("unitSystem")]
    public long UnitSystem { get; set; }

    [JsonProperty("state")]
    public object State { get; set; }

    [JsonProperty("createdBy")]
    public string CreatedBy { get; set; }

    [JsonProperty("created")]
    public DateTimeOffset Created { get; set; }

    [JsonProperty("updatedBy")]
    public string UpdatedBy { get; set; }

    [JsonProperty("updated")]
    public DateTimeOffset Updated { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }
}
