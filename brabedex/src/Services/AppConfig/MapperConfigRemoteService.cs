/*
 * Fetches the MapperConfig component of the Building page from the remote app configuration
 * service, using the current session's id token, and returns it as a MapperConfig or null. The
 * public method reads the session, derives the host, performs one GET, takes the componentConfig
 * JSON out of the returned component and deserializes that into the mapping configuration. Every
 * failure, from a missing session to a thrown exception, is logged and ends in null. The caller
 * decides what to use instead.
 */
using System;
using System.Text.RegularExpressions;
using NLog;
using brabedex.Models.AppConfig;
using brabedex.Models.Mapper;
using Podium.Shared.Models;
using Podium.Shared.Services;
using Newtonsoft.Json;
using RestSharp;

namespace brabedex.Services.AppConfig
{
    public class MapperConfigRemoteService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string DefaultAppCode = "ENVISION";
        private const string DefaultPageName = "Building";
        private const string DefaultComponentName = "MapperConfig";

        public MapperConfig TryLoadRemoteMapperConfig()
        {
            try
            {
                // The shared session is read on every call, so the request uses whoever is signed
                // in at that moment.
                AuthDto auth = SessionManager.Instance.GetAuth();

                if (auth == null)
                {
                    Logger.Info("[MapperConfig] Remote fetch skipped: no authenticated session.");
                    return null;
                }

                string idToken = auth.IdToken;

                if (string.IsNullOrWhiteSpace(idToken))
                {
                    Logger.Warn("[MapperConfig] Remote fetch skipped: missing idToken.");
                    return null;
                }

                // Same host rules as the access check: a tenant subdomain of the three known
                // environments collapses to the shared host, and a blank URL gives a fixed
                // default.
                string appConfigBaseUrl = ResolveAppConfigBaseUrl(auth.TenantInfo?.BaseUrl);

                // This path names the component directly, so the response is a single component
                // object, not the array returned by the components list.
                string apiPath =
                    $"/api/tenancy/appconfig/apps/{DefaultAppCode}/pages/{DefaultPageName}/components/{DefaultComponentName}";

                Logger.Info("[MapperConfig] Remote fetch start: " + appConfigBaseUrl + apiPath);

                // ThrowOnAnyError = false keeps HTTP and transport failures on the response for
                // the IsSuccessful check below. The timeout is 30000 ms.
                var client = new RestClient(
                    new RestClientOptions(appConfigBaseUrl)
                    {
                        MaxTimeout = 30000,
                        ThrowOnAnyError = false
                    });

                var request = new RestRequest(apiPath, Method.Get);
                request.AddHeader("Authorization", "Bearer " + idToken);
                request.AddHeader("Accept", "application/json");

                var response = client.Execute(request);

                Logger.Info($"[MapperConfig] Remote fetch status: {(int)response.StatusCode} {response.StatusCode}");

                if (!response.IsSuccessful || string.IsNullOrWhiteSpace(response.Content))
                {
                    Logger.Warn("[MapperConfig] Remote fetch failed. Error=" + response.ErrorMessage + "; Body=" + Trim(response.Content));
                    return null;
                }

                // Deserialization takes two steps: first the component envelope, then the
                // componentConfig JSON text it carries. A null envelope or an empty config both
                // stop at the check below.
                AppComponentConfigDto component =
                    JsonConvert.DeserializeObject<AppComponentConfigDto>(response.Content);

                string componentConfigJson = component?.GetComponentConfigJson();

                if (string.IsNullOrWhiteSpace(componentConfigJson))
                {
                    Logger.Warn("[MapperConfig] Remote fetch returned empty componentConfig.");
                    return null;
                }

                MapperConfig mapperConfig =
                    JsonConvert.DeserializeObject<MapperConfig>(componentConfigJson);

                // A config with a null or empty MappingItems list counts as unusable and is
                // reported the same way as a missing config.
                if (mapperConfig == null || mapperConfig.MappingItems == null || mapperConfig.MappingItems.Count == 0)
                {
                    Logger.Warn("[MapperConfig] Remote fetch returned invalid/empty MapperConfig.");
                    return null;
                }

                Logger.Info($"[MapperConfig] Remote fetch success: items={mapperConfig.MappingItems.Count}");

                return mapperConfig;
            }
            catch (Exception ex)
            {
                // Malformed JSON at either deserialization step ends up here and also yields null.
                Logger.Error(ex, "[MapperConfig] Remote fetch exception.");
                return null;
            }
        }

        /// <summary>
        /// Trims the URL and drops trailing slashes, then replaces a single-label tenant host under
        /// each known domain with that domain's bare host. Other URLs pass through unchanged.
        /// </summary>
        private static string ResolveAppConfigBaseUrl(string podiumBaseUrl)
        {
            if (string.IsNullOrWhiteSpace(podiumBaseUrl))
                return "https://app.platform.example";

            string raw = podiumBaseUrl.Trim().TrimEnd('/');

            raw = Regex.Replace(
                raw,
                @"^https://[^.]+\.app-dev\.platform\.example$",
                "https://app-dev.platform.example",
                RegexOptions.IgnoreCase);

            raw = Regex.Replace(
                raw,
                @"^https://[^.]+\.app-qa\.platform\.example$",
                "https://app-qa.platform.example",
                RegexOptions.IgnoreCase);

            raw = Regex.Replace(
                raw,
                @"^https://[^.]+\.app\.platform\.example$",
                "https://app.platform.example",
                RegexOptions.IgnoreCase);

            return raw;
        }

        /// <summary>
        /// Caps logged response bodies at their first 500 characters; null or blank gives an empty
        /// string.
        /// </summary>
        private static string Trim(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                return string.Empty;

            return content.Length <= 500
                ? content
                : content.Substring(0, 500);
        }
    }
}
