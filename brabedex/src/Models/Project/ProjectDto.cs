/*
 * One page of projects together with its paging metadata.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace brabedex.Models.Project;

public class ProjectDto
{
    [JsonProperty("data")]
    public List<Project> Data { get; set; }

    [JsonProperty("metadata")]
    public Metadata Metadata { get; set; }
}
