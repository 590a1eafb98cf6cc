/*
 * Reports a scenario_loaded event to the tenant's scenario events endpoint after a scenario is
 * loaded, without blocking or failing the caller. TrackScenarioLoaded hands the work to the thread
 * pool. The background method checks the ids, reads the session and builds default properties
 * overlaid by caller extras. It then serializes the payload without null fields and posts it with
 * up to two attempts. Every error is logged and swallowed, so a failure never reaches the load
 * that triggered the event. Posting also changes process-wide ServicePointManager settings.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using brabedex.Models.Project;
using brabedex.Models.Scenario;
using Podium.Shared.Models;
using Podium.Shared.Services;

namespace brabedex.Services.Events
{
    using Project = brabedex.Models.Project.Project;
    using Scenario = brabedex.Models.Scenario.Scenario;
    public class ScenarioEventService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string EventNameScenarioLoaded = "scenario_loaded";
        private const string SourceRevit = "revit";

        public void TrackScenarioLoaded(
            Project project,
            Scenario scenario,
            Guid? modelId,
            string importMode,
            string modelType,
            IDictionary<string, object> additionalProperties = null)
        {
            // The task is neither returned nor awaited, so this returns at once and callers cannot
            // observe completion. Exceptions are handled inside the worker method.
            Task.Run(() =>
            {
                TrackScenarioLoadedInternal(
                    project,
                    scenario,
                    modelId,
                    importMode,
                    modelType,
                    additionalProperties);
            });
        }

        private void TrackScenarioLoadedInternal(
            Project project,
            Scenario scenario,
            Guid? modelId,
            string importMode,
            string modelType,
            IDictionary<string, object> additionalProperties)
        {
            try
            {
                // At least one of project or scenario is required, otherwise the event would carry
                // neither id.
                if (project == null && scenario == null)
                {
                    Logger.Warn("[LANROLIA-30028][Revit] Skipping scenario loaded event. Project and scenario are both null.");
                    return;
                }

                // A model id without a scenario is rejected, so every event with a modelId also
                // has a scenarioId.
                if (modelId.HasValue && scenario == null)
                {
                    Logger.Warn("[LANROLIA-30028][Revit] Skipping scenario loaded event. modelId is available but scenarioId is missing.");
                    return;
                }

                // The session is read on the worker thread when the task runs, not when
                // TrackScenarioLoaded was called. A null session or null TenantInfo throws on the
                // next line; the catch below handles it and no event is sent.
                var auth = SessionManager.Instance.GetAuth();

                var tenantBaseUrl = auth.TenantInfo.BaseUrl;
                var eventsUrl = BuildScenarioEventsUrl(tenantBaseUrl);

                var idToken = auth.IdToken;
                var userId = auth.GetUserId();

                var properties = BuildDefaultProperties(
                    project,
                    scenario,
                    importMode,
                    modelType);

                // Caller extras override defaults with the same key; for example, passing
                // "importMode" replaces the argument's value. Entries with a blank key or a null
                // value are skipped, so they never remove a default.
                if (additionalProperties != null)
                {
                    foreach (var property in additionalProperties)
                    {
                        if (string.IsNullOrWhiteSpace(property.Key) || property.Value == null)
                            continue;

                        properties[property.Key] = property.Value;
                    }
                }

                // Ids become strings and ModelId is set only when supplied. CreatedAt is UTC time
                // in the round-trip "O" format.
                var payload = new ScenarioEventPayload
                {
                    EventName = EventNameScenarioLoaded,
                    Source = SourceRevit,
                    UserId = userId,
                    ProjectId = project != null ? project.Id.ToString() : null,
                    ScenarioId = scenario != null ? scenario.Id.ToString() : null,
                    ModelId = modelId.HasValue ? modelId.Value.ToString() : null,
                    CreatedAt = DateTime.UtcNow.ToString("O"),
                    Properties = properties
                };

                // NullValueHandling.Ignore leaves out null payload fields, so a missing project or
                // model sends no projectId or modelId key at all.
                var body = JsonConvert.SerializeObject(
                    payload,
                    new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });

                Logger.Info(
                    $"[LANROLIA-30028][Revit] Posting scenario loaded event to {eventsUrl}. " +
                    $"ProjectId={payload.ProjectId}, ScenarioId={payload.ScenarioId}, ModelId={payload.ModelId}, " +
                    $"Source={payload.Source}, ImportMode={importMode}, ModelType={modelType}");

                Logger.Debug("[LANROLIA-30028][Revit] Scenario loaded event payload: " + body);

                // False means a non-retryable status or two failed attempts. Each attempt has
                // already been logged, so only success is logged again here.
                var posted = PostEventWithRetry(eventsUrl, idToken, body);

                if (posted)
                {
                    Logger.Info(
                        $"[LANROLIA-30028][Revit] ✅ Scenario loaded event captured successfully. " +
                        $"ScenarioId={payload.ScenarioId}, ModelId={payload.ModelId}");
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(
                    ex,
                    "[LANROLIA-30028][Revit] Scenario loaded event capture failed. Import flow will continue.");
            }
        }

        private static bool PostEventWithRetry(
            string eventsUrl,
            string idToken,
            string body)
        {
            // These assignments change static state for every connection in the process, not just
            // this call. TLS 1.2 is OR-ed into the protocols already enabled, and the 100-continue
            // handshake is turned off so the body is sent along with the headers.
            try
            {
                // Force modern TLS for the event API call.
                System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.Expect100Continue = false;
            }
            catch
            {
                // Ignore process-wide TLS/ServicePoint setup failures.
                // Continue with default HttpClient behavior.
            }

            // Two attempts in total, which means at most one retry.
            const int maxAttempts = 2;

            for (var attempt = 1; attempt <= maxAttempts; attempt++)
            {
                try
                {
                    Logger.Info($"[LANROLIA-30028][Revit] Event API HTTP POST attempt {attempt}/{maxAttempts} started.");

                    // Each attempt builds and disposes its own client and 30-second token, so a
                    // retry starts with a fresh timeout.
                    using (var httpClient = new HttpClient())
                    using (var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                    {
                        // The request timeout is driven by the cancellation token instead of HttpClient.Timeout.
                        httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                        httpClient.DefaultRequestHeaders.Authorization =
                            new AuthenticationHeaderValue("Bearer", idToken);

                        httpClient.DefaultRequestHeaders.Accept.Clear();
                        httpClient.DefaultRequestHeaders.Accept.Add(
                            new MediaTypeWithQualityHeaderValue("application/json"));

                        using (var content = new StringContent(body, System.Text.Encoding.UTF8, "application/json"))
                        {
                            Logger.Info($"[LANROLIA-30028][Revit] Event API HTTP POST attempt {attempt}/{maxAttempts} sending request body.");

                            // Blocks until the response arrives. This runs on the pool thread
                            // started by TrackScenarioLoaded, not on the caller's thread.
                            var response = httpClient
                                .PostAsync(eventsUrl, content, cancellationTokenSource.Token)
                                .GetAwaiter()
                                .GetResult();

                            var responseText = response.Content
                                .ReadAsStringAsync()
                                .GetAwaiter()
                                .GetResult();

                            Logger.Info(
                                $"[LANROLIA-30028][Revit] Event API HTTP POST attempt {attempt}/{maxAttempts} completed. " +
                                $"Status={(int)response.StatusCode} {response.StatusCode}, Response={responseText}");

                            if (response.IsSuccessStatusCode)
                                return true;

                            // A 2xx status returns true. A 408 or any 5xx falls through to the
                            // retry. Any other status below 500, such as 401 or 404, returns false
                            // at once without retrying.
                            if ((int)response.StatusCode < 500 &&
                                response.StatusCode != HttpStatusCode.RequestTimeout)
                            {
                                return false;
                            }
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // When the 30-second token fires, the cancellation surfaces as
                    // OperationCanceledException (TaskCanceledException derives from it) and the
                    // loop moves on to the next attempt.
                    Logger.Warn(ex, $"[LANROLIA-30028][Revit] Event API HTTP POST attempt {attempt}/{maxAttempts} timed out after 30 seconds.");
                }
                catch (HttpRequestException ex)
                {
                    Logger.Warn(ex, $"[LANROLIA-30028][Revit] Event API HTTP POST attempt {attempt}/{maxAttempts} failed due to HTTP request error.");
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, $"[LANROLIA-30028][Revit] Event API HTTP POST attempt {attempt}/{maxAttempts} threw exception.");
                }

                // Waits 1500 ms after every failed attempt, including the last, so a final failure
                // returns about 1.5 s later.
                Thread.Sleep(1500);
            }

            return false;
        }

        /// <summary>
        /// Resolves the events endpoint from the tenant base URL after trimming and removing
        /// trailing slashes, comparing case-insensitively. A blank URL gives a fixed dev endpoint,
        /// and a URL already ending in the events path is used as is. One ending in the scenario
        /// path gets "/events" added. Three exact tenant hosts map to their shared environment
        /// hosts; anything else gets the events path appended. For example, a base ending in
        /// "/api/env/scenario/" loses the slash and gains "/events".
        /// </summary>
        private static string BuildScenarioEventsUrl(string baseUrl)
        {
            var normalizedBaseUrl = (baseUrl ?? string.Empty).Trim().TrimEnd('/');

            if (string.IsNullOrWhiteSpace(normalizedBaseUrl))
                return "https://app-dev.platform.example/api/env/scenario/events";

            if (normalizedBaseUrl.EndsWith("/api/env/scenario/events", StringComparison.OrdinalIgnoreCase))
                return normalizedBaseUrl;

            if (normalizedBaseUrl.EndsWith("/api/env/scenario", StringComparison.OrdinalIgnoreCase))
                return normalizedBaseUrl + "/events";

            if (normalizedBaseUrl.Equals(
                    "https://tenant.app-dev.platform.example",
                    StringComparison.OrdinalIgnoreCase))
            {
                return "https://app-dev.platform.example/api/env/scenario/events";
            }

            if (normalizedBaseUrl.Equals(
                    "https://tenant.app-qa.platform.example",
                    StringComparison.OrdinalIgnoreCase))
            {
                return "https://app-qa.platform.example/api/env/scenario/events";
            }

            if (normalizedBaseUrl.Equals(
                    "https://tenant.app.platform.example",
                    StringComparison.OrdinalIgnoreCase))
            {
                return "https://app.platform.example/api/env/scenario/events";
            }

            if (normalizedBaseUrl.Equals("https://app-dev.platform.example", StringComparison.OrdinalIgnoreCase) ||
                normalizedBaseUrl.Equals("https://app-qa.platform.example", StringComparison.OrdinalIgnoreCase) ||
                normalizedBaseUrl.Equals("https://app.platform.example", StringComparison.OrdinalIgnoreCase))
            {
                return normalizedBaseUrl + "/api/env/scenario/events";
            }

            return normalizedBaseUrl + "/api/env/scenario/events";
        }

        private static Dictionary<string, object> BuildDefaultProperties(
            Project project,
            Scenario scenario,
            string importMode,
            string modelType)
        {
            // The defaults always include plugin, appId, pluginVersion, importMode and modelType.
            // Names are added only for objects that are present, with a null name sent as an empty
            // string.
            var properties = new Dictionary<string, object>
            {
                ["plugin"] = "Revit",
                ["appId"] = SourceRevit,
                ["pluginVersion"] = GetPluginVersion(),
                ["importMode"] = importMode,
                ["modelType"] = modelType
            };

            if (project != null)
                properties["projectName"] = project.Name ?? string.Empty;

            if (scenario != null)
                properties["scenarioName"] = scenario.Name ?? string.Empty;

            return properties;
        }

        private static string GetPluginVersion()
        {
            try
            {
                return System.Reflection.Assembly
                    .GetExecutingAssembly()
                    .GetName()
                    .Version?.ToString() ?? "unknown";
            }
            catch
            {
                return "unknown";
            }
        }

        /// <summary>
        /// The JSON body sent to the events endpoint. JsonProperty attributes give it camelCase
        /// keys, and Properties starts out as an empty dictionary.
        /// </summary>
        private sealed class ScenarioEventPayload
        {
            [JsonProperty("eventName")]
            public string EventName { get; set; }

            [JsonProperty("source")]
            public string Source { get; set; }

            [JsonProperty("userId")]
            public string UserId { get; set; }

            [JsonProperty("projectId")]
            public string ProjectId { get; set; }

            [JsonProperty("scenarioId")]
            public string ScenarioId { get; set; }

            [JsonProperty("modelId")]
            public string ModelId { get; set; }

            [JsonProperty("createdAt")]
            public string CreatedAt { get; set; }

            [JsonProperty("properties")]
            public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();
        }
    }
}
