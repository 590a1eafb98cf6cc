using System;

namespace Podium.Shared.Services.Auth
{
    /// <summary>
    /// The service refused the sign-in. The message is shown to the user.
    /// </summary>
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }
}
