/*
 * Checks sign-in against a local Podium server. A password sign-in puts the tenant and user into
 * the shared session, and a wrong password is refused with a fixed message. Microsoft sign-in
 * works with and without an email hint and refuses an account that has no Microsoft sign-in.
 * AppConfig saves to and reloads from a file, with defaults when the file is missing.
 */
using System.IO;
using Podium.Shared.Config;
using Podium.Shared.Services;
using Podium.Shared.Services.Auth;
using Xunit;

namespace brabedex.Tests.Service
{
    [Collection("Session")]
    public class SignInTests
    {
        [Fact]
        public void PasswordSignIn_PutsTheTenantAndUserInTheSession()
        {
            using var server = PodiumStandIn.Start();
            var config = new AppConfig { PodiumUrl = server.BaseUrl };

            SessionManager.Instance.SetAuth(new PodiumAuthService(config).Authenticate(PodiumStandIn.Email, PodiumStandIn.Password));

            var auth = SessionManager.Instance.GetAuth();
            // The tenant base URL is expected to be the server's own URL, which later service
            // calls use as their base.
            Assert.Equal(server.BaseUrl, auth.TenantInfo.BaseUrl);
            Assert.Equal(PodiumStandIn.UserId, auth.GetUserId());
            Assert.Equal(PodiumStandIn.Email, auth.Email);
        }

        [Fact]
        public void PasswordSignIn_WrongPassword_IsRefused()
        {
            using var server = PodiumStandIn.Start();
            var service = new PodiumAuthService(new AppConfig { PodiumUrl = server.BaseUrl });

            // Authenticate throws rather than returning null, and the message is compared exactly.
            var refused = Assert.Throws<AuthenticationException>(() => service.Authenticate(PodiumStandIn.Email, "wrong"));
            Assert.Equal("Invalid email or password.", refused.Message);
        }

        [Fact]
        public void MicrosoftSignIn_PutsItsUserInTheSession_AndRefusesAnAccountWithoutMicrosoft()
        {
            using var server = PodiumStandIn.Start();
            var service = new PodiumSsoAuthService(new AppConfig { PodiumUrl = server.BaseUrl });

            SessionManager.Instance.SetAuth(service.AuthenticateWithMicrosoft(PodiumStandIn.SsoEmail));

            var auth = SessionManager.Instance.GetAuth();
            Assert.Equal(server.BaseUrl, auth.TenantInfo.BaseUrl);
            Assert.Equal(PodiumStandIn.SsoUserId, auth.GetUserId());
            // No hint: the broker's signed-in account answers, and its email comes back.
            Assert.Equal(PodiumStandIn.SsoEmail, service.AuthenticateWithMicrosoft(null).Email);
            // The password user's email has no Microsoft account behind it, so this sign-in
            // throws.
            Assert.Throws<AuthenticationException>(() => service.AuthenticateWithMicrosoft(PodiumStandIn.Email));
        }

        [Fact]
        public void AppConfig_RoundTripsThroughItsFile_AndAMissingFileGivesDefaults()
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("appconfig").FullName, "config.json");
            // The file does not exist yet, so loading gives defaults, where RememberMe is false.
            Assert.False(AppConfig.LoadFromFile(path).RememberMe);

            new AppConfig { PodiumUrl = "https://acme.app.podium.io", UserEmail = PodiumStandIn.Email, RememberMe = true }.SaveToFile(path);

            var loaded = AppConfig.LoadFromFile(path);
            Assert.Equal("https://acme.app.podium.io", loaded.PodiumUrl);
            Assert.Equal(PodiumStandIn.Email, loaded.UserEmail);
            Assert.True(loaded.RememberMe);
            // Removes the temp folder made above, including the saved config file.
            Directory.Delete(Path.GetDirectoryName(path), true);
        }
    }
}
