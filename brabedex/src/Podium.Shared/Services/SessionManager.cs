using Podium.Shared.Models;

namespace Podium.Shared.Services
{
    /// <summary>
    /// Holds the signed-in session for the life of the Revit process. Read from worker threads
    /// too (the event service), so access is locked.
    /// </summary>
    public sealed class SessionManager
    {
        public static SessionManager Instance { get; } = new SessionManager();

        private readonly object _lock = new object();
        private AuthDto _auth;

        private SessionManager()
        {
        }

        /// <summary>
        /// The current session, or null when nobody is signed in.
        /// </summary>
        public AuthDto GetAuth()
        {
            lock (_lock)
                return _auth;
        }

        public void SetAuth(AuthDto auth)
        {
            lock (_lock)
                _auth = auth;
        }
    }
}
