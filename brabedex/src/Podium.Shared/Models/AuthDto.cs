using brabedex.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Podium.Shared.Common.Models;

namespace Podium.Shared.Models
{
    /// <summary>
    /// The signed-in session as the sign-in services answer it: the ID token sent as the bearer
    /// of every call, the user's email and the tenant the calls go to.
    /// </summary>
    public class AuthDto
    {
        [JsonProperty("idToken")]
        public string IdToken { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("tenantInfo")]
        public TenantInfo TenantInfo { get; set; }

        /// <summary>
        /// The user id is the "sub" claim of the ID token (the signature is not checked here).
        /// </summary>
        public string GetUserId()
        {
            var claims = JObject.Parse(JwtUtil.DecodeJwtPayload(IdToken));
            return claims["sub"]?.ToString();
        }
    }
}
