using System;
using System.Text;

namespace brabedex.Utils
{
    /// <summary>
    /// A utility class for working with JWT tokens.
    /// </summary>
    public class JwtUtil
    {
        /// <summary>
        /// Decodes the payload portion of a JWT token without validating the signature.
        /// </summary>
        /// <param name="token">The JWT token string.</param>
        /// <returns>The decoded payload as a JSON string.</returns>
        /// <exception cref="ArgumentException">Thrown if token is not properly structured.</exception>
        public static string DecodeJwtPayload(string token)
        {
            // A null token throws here. The token must have exactly three dot-separated segments.
            var parts = token.Split('.');
            if (parts.Length != 3)
                throw new ArgumentException("Invalid JWT");

            var payload = parts[1];
            // Convert Base64Url → Base64
            payload = payload.Replace('-', '+').Replace('_', '/');

            // Base64Url drops padding. A length that leaves remainder 2 (for example 10
            // characters) gets "==" and remainder 3 gets "=". Remainder 1 is never valid and makes
            // FromBase64String throw FormatException.
            switch (payload.Length % 4)
            {
                case 2: payload += "=="; break;
                case 3: payload += "="; break;
            }

            var jsonBytes = Convert.FromBase64String(payload);
            return Encoding.UTF8.GetString(jsonBytes);
        }
    }
}
