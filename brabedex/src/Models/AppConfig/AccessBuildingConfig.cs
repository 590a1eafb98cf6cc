/*
 * Holds JSON-bound configuration types: a building-access switch with its message, the outcome of
 * an access check, and per-component settings that carry a list of role entries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace brabedex.Models.AppConfig
{
    public class AccessBuildingConfig
    {
        /// <summary>
        /// Nullable, so a missing or null "enabled" key stays null instead of becoming false.
        /// </summary>
        [JsonProperty("enabled")]
        public bool? Enabled { get; set; }

        [JsonProperty("disabledMessage")]
        public string DisabledMessage { get; set; }
    }

    /// <summary>
    /// A new instance reports access as allowed, with a default reason and message, so a denial has
    /// to set CanAccess to false and overwrite these defaults.
    /// </summary>
    public class AccessBuildingAuthorizationResult
    {
        public bool CanAccess { get; set; } = true;
        public string DisabledMessage { get; set; } = "Please get in touch with the Podium team to update your license.";
        public string Reason { get; set; } = "Allowed by default.";
    }

    public class AppComponentConfigDto
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("appCode")]
        public string AppCode { get; set; }

        [JsonProperty("componentName")]
        public string ComponentName { get; set; }

        [JsonProperty("pageName")]
        public string PageName { get; set; }

        /// <summary>
        /// Kept as a raw JToken, so the config can arrive as a JSON object, an array or a string
        /// that already holds serialized JSON.
        /// </summary>
        [JsonProperty("componentConfig")]
        public JToken ComponentConfig { get; set; }

        [JsonProperty("roles")]
        public List<AppComponentRoleDto> Roles { get; set; }

        // Method to get the ComponentConfig as a formatted JSON string
        public string GetComponentConfigJson()
        {
            // A missing property and an explicit JSON null both return null. A string token such
            // as "{\"a\":1}" is returned as its own text without added quotes, and an object comes
            // back compact, with no indentation.
            if (ComponentConfig == null || ComponentConfig.Type == JTokenType.Null)
                return null;

            // If the JToken is a string, return it directly
            if (ComponentConfig.Type == JTokenType.String)
                return ComponentConfig.Value<string>();

            // Otherwise, return it as a JSON string (e.g., objects, lists, etc.)
            return ComponentConfig.ToString(Formatting.None);
        }
    }

    public class AppComponentRoleDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("role")]
        public string Role { get; set; }
    }
}
