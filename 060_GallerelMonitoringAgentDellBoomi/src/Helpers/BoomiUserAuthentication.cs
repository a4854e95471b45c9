/*
 * Builds the username/password credential string by joining the two with a colon and
 * Base64-encoding the result.
 */
using Gallerel.MonitoringAgent.DellBoomi.App.Extensions;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Helpers
{
    public class BoomiUserAuthentication : IBoomiAuthentication
    {
        /// <summary>
        /// Username and Password stay null here. They must be assigned before
        /// CreateAuthorizationHeader, or they interpolate as empty text.
        /// </summary>
        public BoomiUserAuthentication()
        {
        }

        public BoomiUserAuthentication(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string CreateAuthorizationHeader()
        {
            return $"{Username}:{Password}".ToBase64();
        }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
