/*
 * Decides whether the current user may open the building feature by reading a remote component
 * configuration and comparing it with the roles carried in the user's id token. EvaluateAccess
 * drives the flow: it fetches the Building page's component list over HTTP, picks the
 * AccessBuilding entry, parses that entry's componentConfig JSON for an enabled flag and a
 * message, and then checks the entry's role list against roles decoded from the token. Missing
 * auth, a missing token, a failed fetch, an absent component and any thrown exception all grant
 * access. Only an explicit enabled=false or a failed role match denies it. The class keeps no
 * state beyond constants and a logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using Podium.Shared.Models;
using Podium.Shared.Services;
using brabedex.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using brabedex.Models.AppConfig;
using RestSharp;

namespace brabedex.Services.AppConfig
{
    /// <summary>
    /// Revit plugin helper for applying AccessBuilding component config.
    ///
    /// Source of truth:
    /// GET /api/tenancy/appconfig/apps/ENVISION/pages/Building/components
    ///
    /// Finds component:
    /// AccessBuilding
    ///
    /// Behavior:
    /// - If componentConfig.enabled == false => block access
    /// - Else if roles is empty/null => allow access
    /// - Else compare roles with user roles from JWT claims realm_access.roles, role or roles
    /// </summary>
    public class AccessBuildingConfigService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string AppCode = "ENVISION";
        private const string PageName = "Building";
        private const string ComponentName = "AccessBuilding";

        private const string DefaultDisabledMessage =
            "Please get in touch with the Podium team to update your license.";

        public AccessBuildingAuthorizationResult EvaluateAccess(AuthDto auth)
        {
            // The result starts out permissive and carries the default message. Each early return
            // below changes only Reason, so every path that does not explicitly deny keeps
            // CanAccess true.
            var result = new AccessBuildingAuthorizationResult
            {
                CanAccess = true,
                DisabledMessage = DefaultDisabledMessage,
                Reason = "Allowed by default."
            };

            try
            {
                if (auth == null)
                {
                    result.Reason = "No auth supplied. Allowing access by default.";

                    Logger.Warn("[AccessBuilding] Auth is null. Allowing access by default.");

                    return result;
                }

                if (string.IsNullOrWhiteSpace(auth.IdToken))
                {
                    result.Reason = "Missing idToken. Allowing access by default.";

                    Logger.Warn("[AccessBuilding] Missing idToken. Allowing access by default.");

                    return result;
                }

                // Returns null both when the HTTP call fails and when the list lacks the
                // component. The two cases differ only in what gets logged.
                var component = TryGetAccessBuildingComponent(auth);

                if (component == null)
                {
                    result.Reason = "AccessBuilding component not found or App Config unavailable. Allowing access by default.";

                    Logger.Warn("[AccessBuilding] Component not found or unavailable. Allowing access by default.");

                    return result;
                }

                // In the shown code ParseConfig falls back to an enabled config for empty, null or
                // unparseable JSON rather than returning null. The null checks below still guard
                // against a null.
                var accessConfig = ParseConfig(component);

                // A configured message is trimmed, and a null, empty or whitespace message falls
                // back to the default. It is stored on the result before the enabled check, so
                // allowed and denied results both carry it.
                var disabledMessage = string.IsNullOrWhiteSpace(accessConfig?.DisabledMessage)
                    ? DefaultDisabledMessage
                    : accessConfig.DisabledMessage.Trim();

                result.DisabledMessage = disabledMessage;

                // Denial here depends only on the parsed flag being false. Settings other than
                // Enabled and DisabledMessage play no part in the decision.
                if (accessConfig != null && accessConfig.Enabled == false)
                {
                    result.CanAccess = false;
                    result.Reason = "AccessBuilding component is disabled.";

                    Logger.Info("[AccessBuilding] Access denied because component enabled=false.");

                    return result;
                }

                // Roles come from the component entry itself, not from componentConfig. Blank
                // entries are dropped and the rest are trimmed and de-duplicated ignoring case, so
                // ["Admin", " admin ", ""] becomes ["Admin"]. A null Roles list yields an empty
                // list.
                var allowedRoles = component.Roles?
                    .Where(r => !string.IsNullOrWhiteSpace(r.Role))
                    .Select(r => r.Role.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList() ?? new List<string>();

                // An empty list after filtering means no restriction. A role list made only of
                // blank entries therefore also lets everyone in.
                if (allowedRoles.Count == 0)
                {
                    result.CanAccess = true;
                    result.Reason = "AccessBuilding roles are empty/null. Allowing all roles.";

                    Logger.Info("[AccessBuilding] Access allowed. roles empty/null => all roles allowed.");

                    return result;
                }

                // The token is decoded only once a role check is needed. If it cannot be parsed
                // the list comes back empty, the match below fails and access is denied.
                var userRoles = GetUserRoles(auth.IdToken);

                // A single overlap is enough, compared ignoring case. For example, user roles
                // ["viewer", "EDITOR"] against allowed ["editor"] match, so CanAccess becomes
                // true.
                var hasMatchingRole = userRoles.Any(userRole =>
                    allowedRoles.Any(allowedRole =>
                        string.Equals(
                            allowedRole,
                            userRole,
                            StringComparison.OrdinalIgnoreCase)));

                result.CanAccess = hasMatchingRole;
                // Both role lists go into Reason, so a denial can be diagnosed from the result
                // alone.
                result.Reason = hasMatchingRole
                    ? $"User role matched AccessBuilding roles. UserRoles=[{string.Join(", ", userRoles)}], AllowedRoles=[{string.Join(", ", allowedRoles)}]"
                    : $"User role did not match AccessBuilding roles. UserRoles=[{string.Join(", ", userRoles)}], AllowedRoles=[{string.Join(", ", allowedRoles)}]";

                Logger.Info($"[AccessBuilding] Access evaluated. CanAccess={result.CanAccess}. {result.Reason}");

                return result;
            }
            catch (Exception ex)
            {
                // Failures not handled inside the helpers grant access, for example invalid JSON
                // in the component list response. The exception message is appended to Reason.
                result.CanAccess = true;
                result.Reason = "Exception while evaluating AccessBuilding. Allowing access by default. " + ex.Message;

                Logger.Error(ex, "[AccessBuilding] Evaluation failed. Allowing access by default.");

                return result;
            }
        }

        private static AppComponentConfigDto TryGetAccessBuildingComponent(AuthDto auth)
        {
            // Maps the tenant base URL to the shared configuration host; a missing TenantInfo
            // gives a fixed default host.
            var appConfigBaseUrl = ResolveAppConfigBaseUrl(auth.TenantInfo?.BaseUrl);
            var apiPath =
                $"/api/tenancy/appconfig/apps/{AppCode}/pages/{PageName}/components";

            Logger.Info("[AccessBuilding] Fetch start: " + appConfigBaseUrl + apiPath);

            // A new client is built per call with a 30000 ms timeout. ThrowOnAnyError = false
            // makes transport errors and bad statuses show up on the response instead of as
            // exceptions, which the IsSuccessful check below relies on.
            var client = new RestClient(
                new RestClientOptions(appConfigBaseUrl)
                {
                    MaxTimeout = 30000,
                    ThrowOnAnyError = false
                });

            var request = new RestRequest(apiPath, Method.Get);
            // The id token is what gets sent as the bearer credential.
            request.AddHeader("Authorization", "Bearer " + auth.IdToken);
            request.AddHeader("Accept", "application/json");

            var response = client.Execute(request);

            Logger.Info($"[AccessBuilding] Fetch status: {(int)response.StatusCode} {response.StatusCode}");

            // A non-success status, a transport error or an empty body all yield null. The body is
            // logged cut to its first 500 characters.
            if (!response.IsSuccessful || string.IsNullOrWhiteSpace(response.Content))
            {
                Logger.Warn("[AccessBuilding] Fetch failed. Error=" + response.ErrorMessage + "; Body=" + Trim(response.Content));
                return null;
            }

            // This endpoint returns a JSON array of components. A body of another shape throws
            // here, and that exception is handled in EvaluateAccess.
            var components =
                JsonConvert.DeserializeObject<List<AppComponentConfigDto>>(response.Content);

            // Takes the first entry whose name equals AccessBuilding ignoring case; any later
            // entries with the same name are ignored.
            var component = components?.FirstOrDefault(c =>
                string.Equals(
                    c.ComponentName,
                    ComponentName,
                    StringComparison.OrdinalIgnoreCase));

            if (component == null)
            {
                Logger.Warn("[AccessBuilding] Component 'AccessBuilding' was not found in Building components response.");
                return null;
            }

            Logger.Info($"[AccessBuilding] Component found. Id={component.Id}; Roles={component.Roles?.Count ?? 0}; Config={Trim(component.GetComponentConfigJson())}");

            return component;
        }

        private static AccessBuildingConfig ParseConfig(AppComponentConfigDto component)
        {
            var configJson = component.GetComponentConfigJson();

            // An empty or blank config means the component exists without settings, and it is
            // treated as enabled with the default message.
            if (string.IsNullOrWhiteSpace(configJson))
            {
                Logger.Warn("[AccessBuilding] componentConfig is empty. Treating as enabled.");
                return new AccessBuildingConfig
                {
                    Enabled = true,
                    DisabledMessage = DefaultDisabledMessage
                };
            }

            try
            {
                // A JSON literal null deserializes to null and is replaced just below. Fields
                // missing from the JSON are left as the type initializes them.
                var config = JsonConvert.DeserializeObject<AccessBuildingConfig>(configJson);

                if (config == null)
                {
                    config = new AccessBuildingConfig
                    {
                        Enabled = true,
                        DisabledMessage = DefaultDisabledMessage
                    };
                }

                return config;
            }
            catch (Exception ex)
            {
                // Malformed config counts as enabled rather than denying, in line with the rest of
                // the permissive handling.
                Logger.Warn(ex, "[AccessBuilding] Failed to parse componentConfig. Treating as enabled. Config=" + Trim(configJson));

                return new AccessBuildingConfig
                {
                    Enabled = true,
                    DisabledMessage = DefaultDisabledMessage
                };
            }
        }

        private static List<string> GetUserRoles(string idToken)
        {
            // Roles are gathered from three claim shapes in turn: the realm_access.roles array, a
            // single role value and a roles array. A claim of any other shape, such as roles given
            // as a plain string, is skipped.
            var roles = new List<string>();

            try
            {
                var payload = JwtUtil.DecodeJwtPayload(idToken);
                var obj = JObject.Parse(payload);

                var realmRolesToken = obj["realm_access"]?["roles"];

                if (realmRolesToken is JArray realmRolesArray)
                {
                    roles.AddRange(realmRolesArray
                        .Select(r => r?.ToString())
                        .Where(r => !string.IsNullOrWhiteSpace(r))
                        .Select(r => r.Trim()));
                }

                // ToString on a non-string claim yields its JSON text, so an array or object under
                // role would be added in serialized form.
                var singleRole = obj["role"]?.ToString();

                if (!string.IsNullOrWhiteSpace(singleRole))
                    roles.Add(singleRole.Trim());

                var rolesToken = obj["roles"];

                if (rolesToken is JArray rolesArray)
                {
                    roles.AddRange(rolesArray
                        .Select(r => r?.ToString())
                        .Where(r => !string.IsNullOrWhiteSpace(r))
                        .Select(r => r.Trim()));
                }
            }
            catch (Exception ex)
            {
                // A decode or parse failure keeps whatever roles were gathered before it, so a
                // partial list can still be returned.
                Logger.Warn(ex, "[AccessBuilding] Failed to parse user roles from token.");
            }

            // The final de-duplication ignores case across all three sources and keeps the first
            // spelling seen. For example, realm role "Admin" plus role claim "admin" gives
            // ["Admin"].
            return roles
                .Where(r => !string.IsNullOrWhiteSpace(r))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Collapses a tenant-specific host to its shared environment host; a null or blank input
        /// gives a fixed default host. After trimming and removing trailing slashes, each anchored
        /// pattern matches only a single label in front of one of three known domains. A tenant
        /// host under the QA domain therefore becomes the bare QA host. A URL with a path, or with
        /// two labels in front, passes through unchanged.
        /// </summary>
        private static string ResolveAppConfigBaseUrl(string podiumBaseUrl)
        {
            if (string.IsNullOrWhiteSpace(podiumBaseUrl))
                return "https://app.platform.example";

            var raw = podiumBaseUrl.Trim().TrimEnd('/');

            raw = Regex.Replace(raw, @"^https://[^.]+\.app-dev\.platform\.example$", "https://app-dev.platform.example", RegexOptions.IgnoreCase);
            raw = Regex.Replace(raw, @"^https://[^.]+\.app-qa\.platform\.example$", "https://app-qa.platform.example", RegexOptions.IgnoreCase);
            raw = Regex.Replace(raw, @"^https://[^.]+\.app\.platform\.example$", "https://app.platform.example", RegexOptions.IgnoreCase);

            return raw;
        }

        /// <summary>
        /// Despite its name, this removes no whitespace. It caps log text at its first 500
        /// characters, and null or blank input gives an empty string.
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
