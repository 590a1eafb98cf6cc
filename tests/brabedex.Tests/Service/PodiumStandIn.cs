using System;
using System.IO;
using Podium.Shared.Config;
using Podium.Shared.Models;
using Podium.Shared.Services;
using Podium.Shared.Services.Auth;
using Xunit;

namespace brabedex.Tests.Service
{
    /// <summary>
    /// The session is one per process, so the tests that sign in run one at a time.
    /// </summary>
    [CollectionDefinition("Session", DisableParallelization = true)]
    public class SessionCollection
    {
    }

    /// <summary>
    /// The service stand-in on a free loopback port, with the users of its data folder.
    /// </summary>
    internal static class PodiumStandIn
    {
        public const string Email = "ana.designer@acme.example";
        public const string Password = "Podium-2025!";
        public const string UserId = "3f6b1c2e-8a4d-4e0f-9b7a-1c2d3e4f5a01";
        public const string SsoEmail = "ben.admin@acme.example";
        public const string SsoUserId = "3f6b1c2e-8a4d-4e0f-9b7a-1c2d3e4f5a02";
        public const string SiteModelId = "7c1e4a52-3b8d-4f0e-9a61-2d5b8c0f0a01";
        public const string BuildingModelId = "7c1e4a52-3b8d-4f0e-9a61-2d5b8c0f1b01";

        public static PodiumServer.Server Start() =>
            new PodiumServer.Server(Path.Combine(AppContext.BaseDirectory, "data")).Start();

        /// <summary>Signs in with the password and keeps the session, as the login form does.</summary>
        public static AuthDto SignIn(PodiumServer.Server server)
        {
            var auth = new PodiumAuthService(new AppConfig { PodiumUrl = server.BaseUrl }).Authenticate(Email, Password);
            SessionManager.Instance.SetAuth(auth);
            return auth;
        }
    }
}
