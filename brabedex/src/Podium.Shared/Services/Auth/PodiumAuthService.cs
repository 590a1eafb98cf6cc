using System;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Podium.Shared.Config;
using Podium.Shared.Models;
using RestSharp;

namespace Podium.Shared.Services.Auth
{
    /// <summary>
    /// Signs in with email and password at the Podium URL of the config:
    /// POST /api/auth/login {email, password} answers the session (ID token, email, tenant).
    /// </summary>
    public class PodiumAuthService
    {
        private readonly IAppConfig _config;

        public PodiumAuthService(IAppConfig config)
        {
            _config = config;
        }

        public AuthDto Authenticate(string email, string password)
        {
            var request = new RestRequest("/api/auth/login", Method.Post);
            request.AddJsonBody(new { email, password });
            return ReadAuth(CreateClient(_config).Execute(request), "Invalid email or password.");
        }

        internal static RestClient CreateClient(IAppConfig config, bool followRedirects = true)
        {
            if (!Uri.TryCreate(config?.PodiumUrl?.Trim(), UriKind.Absolute, out var baseUri))
                throw new ArgumentException("Invalid Podium URL: " + config?.PodiumUrl);

            return new RestClient(new RestClientOptions(baseUri)
            {
                MaxTimeout = 30000,
                ThrowOnAnyError = false,
                FollowRedirects = followRedirects
            });
        }

        /// <summary>
        /// 2xx gives the session; 400/401/403 is a refusal (the server's message, else the
        /// default one); anything else, the server could not be reached or failed.
        /// </summary>
        internal static AuthDto ReadAuth(RestResponse response, string refusedMessage)
        {
            if (response.StatusCode == HttpStatusCode.BadRequest
                || response.StatusCode == HttpStatusCode.Unauthorized
                || response.StatusCode == HttpStatusCode.Forbidden)
                throw new AuthenticationException(ServerMessage(response.Content) ?? refusedMessage);

            if (!response.IsSuccessful)
                throw new HttpRequestException($"Sign-in failed: {(int)response.StatusCode} {response.ErrorMessage}");

            return JsonConvert.DeserializeObject<AuthDto>(response.Content);
        }

        private static string ServerMessage(string content)
        {
            try
            {
                return JObject.Parse(content)["message"]?.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
