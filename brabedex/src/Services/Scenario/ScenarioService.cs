/*
 * Loads the scenarios of one project with an authenticated GET and deserializes the body directly
 * as a JSON array of Scenario, unlike the wrapped ProjectDto reply used for projects. Any
 * exception, including one raised for a failed status, is logged, shown in a message box and
 * turned into an empty list, so the method neither throws nor returns null.
 */
using brabedex.Models.Scenario;
using Newtonsoft.Json;
using Podium.Shared.Models;
using Podium.Shared.Services;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Windows;
using NLog;


namespace brabedex.Services.Scenario
{
    public class ScenarioService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public List<Models.Scenario.Scenario> GetScenarios(string projectId)
        {
            try
            {
                // Get authentication from SessionManager
                var auth = SessionManager.Instance.GetAuth();
                string baseUrl = auth.TenantInfo.BaseUrl;
                string idToken = auth.IdToken;

                Logger.Info($"Fetching scenarios for project: {projectId}");

                // With ThrowOnAnyError off, an HTTP error or a timeout after 30 s arrives as an
                // unsuccessful response and is handled by the check below.
                var options = new RestClientOptions(baseUrl)
                {
                    MaxTimeout = 30000,
                    ThrowOnAnyError = false
                };

                var client = new RestClient(options);
                var request = new RestRequest($"/api/env/scenario/projects/{projectId}/scenarios", Method.Get);

                request.AddHeader("Authorization", $"Bearer {idToken}");
                request.AddHeader("Content-Type", "application/json");

                Logger.Info($"Request URL: {baseUrl}/api/env/scenario/projects/{projectId}/scenarios");


                RestResponse response = client.Execute(request);

                Logger.Info($"Response Status: {response.StatusCode}");

                if (!response.IsSuccessful)
                {
                    string errorMsg = $"Scenarios fetch failed: {response.StatusCode}\n" +
                                    $"{response.ErrorMessage}\n" +
                                    $"{response.Content}";
                    Logger.Error(errorMsg);
                    throw new HttpRequestException(errorMsg);
                }

                // The endpoint must return a top-level array; an object-shaped body makes
                // DeserializeObject throw, and the catch below turns that into an empty list.
                var scenarios = JsonConvert.DeserializeObject<List<Models.Scenario.Scenario>>(response.Content);

                // A JSON null body and an empty array both yield a fresh empty list.
                if (scenarios == null || scenarios.Count == 0)
                {
                    Logger.Warn("No scenarios returned");
                    return new List<Models.Scenario.Scenario>();
                }

                Logger.Info($"✅ Successfully fetched {scenarios.Count} scenarios");
                return scenarios;
            }
            catch (Exception ex)
            {
                Logger.Error($"Error fetching scenarios: {ex.Message}\n{ex.StackTrace}");
                // The dialog is modal, so the empty list is returned only after the user dismisses
                // it.
                MessageBox.Show("Error loading scenarios:\n" + ex.Message);
                return new List<Models.Scenario.Scenario>();
            }
        }
    }
}
