/*
 * Fetches one model from the tenant's model runtime REST endpoint using the session's bearer
 * token. GetModel parses the body into ModelDto and returns its Data. GetModelRawJson returns the
 * unparsed body under a longer timeout, and SaveModelJsonToFile writes that body to a timestamped
 * file. Each call reads auth afresh and builds its own RestClient, and failed requests surface as
 * HttpRequestException carrying the status, transport error and body.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using NLog;
using Podium.Shared.Services;
using Newtonsoft.Json;
using RestSharp;
using brabedex.Dtos;

namespace brabedex.Services.Model
{
    public class ModelService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public CubsModel GetModel(string modelId)
        {
            try
            {
                var auth = SessionManager.Instance.GetAuth();
                string baseUrl = auth.TenantInfo.BaseUrl;
                string idToken = auth.IdToken;
                Logger
                    .WithProperty("ModelId", modelId)
                    .Info("Fetching model...");

                // ThrowOnAnyError = false makes RestSharp return failed responses instead of
                // throwing, so the IsSuccessful check below is where errors become exceptions;
                // MaxTimeout is in milliseconds, here 60 s.
                var options = new RestClientOptions(baseUrl)
                {
                    MaxTimeout = 60000,
                    ThrowOnAnyError = false
                };

                var client = new RestClient(options);
                var request = new RestRequest($"/api/cubs/modelruntime/v1/models/{modelId}", Method.Get);

                request.AddHeader("Authorization", $"Bearer {idToken}");
                request.AddHeader("Content-Type", "application/json");

                Logger.Info($"Request URL: {baseUrl}/api/cubs/modelruntime/v1/models/{modelId}");

                RestResponse response = client.Execute(request);

                Logger.Info($"Response Status: {response.StatusCode}");

                if (!response.IsSuccessful)
                {
                    string errorMsg = $"Model fetch failed: {response.StatusCode}\n" +
                                    $"{response.ErrorMessage}\n" +
                                    $"{response.Content}";
                    Logger.Error(errorMsg);
                    throw new HttpRequestException(errorMsg);
                }

                Logger.Info("Fetch model success. Parsing model...");


                var modelWrapper = JsonConvert.DeserializeObject<ModelDto>(response.Content);
                
                // A null wrapper and a wrapper whose Data is null both land here, so callers can
                // rely on a non-null result.
                if (modelWrapper?.Data == null)
                {
                    // Logs at most the first 500 characters of the body: a 1,200-character body
                    // logs 500, an 80-character one logs all 80, and a null body logs nothing
                    // after the label.
                    Logger.Error("Model data is null. Response: " + response.Content?.Substring(0, Math.Min(500, response.Content?.Length ?? 0)));
                    throw new HttpRequestException("Model data is null in response");
                }
                
                Logger
                    .WithProperty("ModelId", modelId)
                    .Info($"✅ Parsed model successfully. Elements: {modelWrapper.Data.Elements?.Count ?? 0}");

                return modelWrapper.Data;
            }
            catch (Exception ex)
            {
                // Errors thrown above were already logged once; they are logged again with the
                // stack trace, and throw; keeps the original stack.
                Logger.Error($"Error fetching model: {ex.Message}\n{ex.StackTrace}");
                throw;
            }
        }

        public string GetModelRawJson(string modelId)
        {
            var auth = SessionManager.Instance.GetAuth();
            string baseUrl = auth.TenantInfo.BaseUrl;
            string idToken = auth.IdToken;
            var options = new RestClientOptions(baseUrl)
            {
                MaxTimeout = 300000,
                ThrowOnAnyError = false
            };

            var client = new RestClient(options);
            var request = new RestRequest($"/api/cubs/modelruntime/v1/models/{modelId}", Method.Get);

            request.AddHeader("Authorization", $"Bearer {idToken}");
            request.AddHeader("Content-Type", "application/json");

            Logger.Info($"Request URL: {baseUrl}/api/cubs/modelruntime/v1/models/{modelId}");

            RestResponse response = client.Execute(request);

            Logger.Info($"Response Status: {response.StatusCode}");

            // Unlike GetModel, a success status with a blank or whitespace-only body also fails
            // here; the timeout above is 300 s, five times GetModel's.
            if (!response.IsSuccessful || string.IsNullOrWhiteSpace(response.Content))
            {
                string errorMsg = $"Model fetch failed: {response.StatusCode}\n" +
                                  $"{response.ErrorMessage}\n" +
                                  $"{response.Content}";
                Logger.Error(errorMsg);
                throw new HttpRequestException(errorMsg);
            }

            return response.Content;
        }

        public string SaveModelJsonToFile(string modelId, string folderPath = null, string filePrefix = null)
        {
            // Only null selects the Desktop; any other value, including an empty string, is used
            // as given.
            if (folderPath == null)
                folderPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

            // Only letters, digits, '-' and '_' survive in the file name, so "ab/c.1" becomes
            // "abc1"; the request itself still uses the unfiltered modelId.
            string safeModelId = new string(modelId.Where(ch => char.IsLetterOrDigit(ch) || ch == '-' || ch == '_').ToArray());
            string safePrefix = string.IsNullOrWhiteSpace(filePrefix) ? "model" : filePrefix.Trim();
            // The timestamp is local time to the second, giving names like
            // model_abc1_<yyyyMMdd_HHmmss>.json, so a second save of the same id within one second
            // overwrites the first.
            string fileName = $"{safePrefix}_{safeModelId}_{DateTime.Now:yyyyMMdd_HHmmss}.json";

            Directory.CreateDirectory(folderPath);
            string fullPath = Path.Combine(folderPath, fileName);

            // The folder already exists by this point, so a failed fetch leaves it in place with
            // no file written.
            string json = GetModelRawJson(modelId);
            File.WriteAllText(fullPath, json);
            Logger.Info($"✅ Model JSON saved: {fullPath}");

            return fullPath;
        }
        
    }
}
