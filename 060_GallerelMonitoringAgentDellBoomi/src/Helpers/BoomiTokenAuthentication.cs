/*
 * Builds the token-login credential string. It prefixes the username with "BOOMI_TOKEN.", joins it
 * to the token with a colon, then Base64-encodes the result.
 */
using Gallerel.MonitoringAgent.DellBoomi.App.Extensions;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Helpers
{
    public class BoomiTokenAuthentication : IBoomiAuthentication
    {
        /// <summary>
        /// Username and Token stay null here and must be set before a header is built. Otherwise
        /// both interpolate as empty text.
        /// </summary>
        public BoomiTokenAuthentication()
        {
        }

        public BoomiTokenAuthentication(string username, string token)
        {
            Username = username;
            Token = token;
        }

        public string CreateAuthorizationHeader()
        {
            return $"BOOMI_TOKEN.{Username}:{Token}".ToBase64();
        }

        public string Username { get; set; }

        public string Token { get; set; }
    }
}
