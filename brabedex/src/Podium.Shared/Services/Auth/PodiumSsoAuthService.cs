using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Web;
using Podium.Shared.Config;
using Podium.Shared.Models;
using RestSharp;

namespace Podium.Shared.Services.Auth
{
    /// <summary>
    /// Microsoft sign-in as an authorization-code exchange at the Podium URL of the config, run
    /// without a browser (silent authorization, OpenID Connect's prompt=none):
    /// 1. GET /api/auth/sso/microsoft/authorize?login_hint&amp;redirect_uri&amp;state&amp;prompt=none;
    ///    the broker answers a redirect to redirect_uri with ?code&amp;state, or ?error when the
    ///    Microsoft account has no session there (login_required).
    /// 2. POST /api/auth/sso/microsoft/token {code, redirectUri} answers the session.
    /// The redirect is read from the answer, not followed, so redirect_uri is never opened.
    /// </summary>
    public class PodiumSsoAuthService
    {
        private const string RedirectUri = "podium-revit://sso";

        private readonly IAppConfig _config;

        public PodiumSsoAuthService(IAppConfig config)
        {
            _config = config;
        }

        /// <param name="loginHint">The account's email; empty lets the broker use its signed-in account.</param>
        public AuthDto AuthenticateWithMicrosoft(string loginHint)
        {
            var client = PodiumAuthService.CreateClient(_config, followRedirects: false);
            string state = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

            var authorize = new RestRequest("/api/auth/sso/microsoft/authorize", Method.Get)
                .AddQueryParameter("login_hint", loginHint ?? string.Empty)
                .AddQueryParameter("redirect_uri", RedirectUri)
                .AddQueryParameter("state", state)
                .AddQueryParameter("prompt", "none");
            var redirect = client.Execute(authorize);

            if (redirect.StatusCode != HttpStatusCode.Redirect && redirect.StatusCode != HttpStatusCode.Found)
                throw new AuthenticationException($"Microsoft sign-in failed: {(int)redirect.StatusCode} {redirect.ErrorMessage}");

            var location = redirect.Headers?.FirstOrDefault(h => string.Equals(h.Name, "Location", StringComparison.OrdinalIgnoreCase))?.Value?.ToString();
            var query = HttpUtility.ParseQueryString(new Uri(location ?? RedirectUri).Query);

            if (query["state"] != state)
                throw new AuthenticationException("Microsoft sign-in answered another request.");
            if (!string.IsNullOrEmpty(query["error"]))
                throw new AuthenticationException(query["error_description"] ?? query["error"]);

            var token = new RestRequest("/api/auth/sso/microsoft/token", Method.Post)
                .AddJsonBody(new { code = query["code"], redirectUri = RedirectUri });
            return PodiumAuthService.ReadAuth(client.Execute(token), "Microsoft sign-in was refused.");
        }
    }
}
