/*
 * Fetches the current user's projects by POSTing a JSON payload built from the session's user ID,
 * and returns the Data list of the ProjectDto reply. Errors are absorbed into message boxes. An
 * InvalidOperationException is shown as an expired session and rethrown, while any other exception
 * is shown and turned into an empty list.
 */
using brabedex.Models.Project;
using Newtonsoft.Json;
using Podium.Shared.Services;
using RestSharp;
using DataFormat = RestSharp.DataFormat;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Windows;

namespace brabedex.Services.Project
{
    public class ProjectService
    {

        /// <summary>
        /// Never returns null; an empty list means either that the server sent none or that the
        /// call failed, and only the dialog and the log tell the two apart.
        /// </summary>
        public List<Models.Project.Project> GetProjects()
        {
            try
            {
                // Get authentication from SessionManager
                var auth = SessionManager.Instance.GetAuth();
                string baseUrl = auth.TenantInfo.BaseUrl;
                string idToken = auth.IdToken;
                string userId = auth.GetUserId();

                _logger.Info($"Fetching projects for user: {userId}");
                _logger.Info($"Base URL: {baseUrl}");

                // Failures come back as responses rather than exceptions, and the request is
                // abandoned after 30 s.
                var options = new RestClientOptions(baseUrl)
                {
                    MaxTimeout = 30000,
                    ThrowOnAnyError = false
                };

                var client = new RestClient(options);
                var request = new RestRequest("/api/env/scenario/projects/v1/fetch", Method.Post);

                request.AddHeader("Authorization", $"Bearer {idToken}");
                request.AddHeader("Content-Type", "application/json");

                var payload = ProjectPayload.Default(userId);
                var jsonPayload = JsonConvert.SerializeObject(payload);
                request.AddStringBody(jsonPayload, DataFormat.Json);

                _logger.Info($"Request URL: {baseUrl}/api/env/scenario/projects/v1/fetch");
                // The full payload, including the user ID, is written to the log.
                _logger.Info($"Payload: {jsonPayload}");

                RestResponse response = client.Execute(request);

                _logger.Info($"Response Status: {response.StatusCode}");

                if (!response.IsSuccessful)
                {
                    string errorMsg = $"Projects fetch failed: {response.StatusCode}\n" +
                                    $"{response.ErrorMessage}\n" +
                                    $"{response.Content}";
                    _logger.Error(errorMsg);
                    throw new HttpRequestException(errorMsg);
                }

                var projectResponse = JsonConvert.DeserializeObject<ProjectDto>(response.Content);

                var projects = projectResponse?.Data;
                if (projects == null || projects.Count == 0)
                {
                    _logger.Warn("No projects returned");
                    return new List<Models.Project.Project>();
                }

                _logger.Info($"✅ Successfully fetched {projects.Count} projects");
                // Indexing [0] is safe here because the empty case has already returned above.
                _logger.Info($"First project: {projects[0].Name} (ID: {projects[0].Id})");
                return projects;
            }
            catch (InvalidOperationException ex)
            {
                // Any InvalidOperationException raised inside the try takes this branch, not only
                // one from GetAuth, and it reaches the caller after the dialog.
                _logger.Error($"Not authenticated: {ex.Message}");
                MessageBox.Show("Session expired. Please login again.");
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error($"Error fetching projects: {ex.Message}\n{ex.StackTrace}");
                // An HttpRequestException from a failed status ends up here, so the caller gets an
                // empty list rather than an exception.
                MessageBox.Show("Error loading projects:\n" + ex.Message);
                return new List<Models.Project.Project>();
            }
        }

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
