/*
 * Paging counters that come with a list of projects in ProjectDto.
 */
using Newtonsoft.Json;

namespace brabedex.Models.Project;

public class Metadata
{
    [JsonProperty("page")]
    public long Page { get; set; }

    [JsonProperty("recordsPerPage")]
    public long RecordsPerPage { get; set; }

    [JsonProperty("totalPages")]
    public long TotalPages { get; set; }

    [JsonProperty("totalRecords")]
    public long TotalRecords { get; set; }
}
