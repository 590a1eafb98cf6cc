using Newtonsoft.Json;

namespace Podium.Shared.Common.Models
{
    /// <summary>
    /// The tenant a session belongs to. BaseUrl is the REST base of the tenant's services.
    /// </summary>
    public class TenantInfo
    {
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("environment")]
        public string Environment { get; set; }

        [JsonProperty("baseUrl")]
        public string BaseUrl { get; set; }
    }
}
