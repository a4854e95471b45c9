/*
 * Holds an on/off switch and OAuth 2.0 client settings: the client id, a protected client secret,
 * the callback, authorize and token URLs, and the requested scope.
 */
using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public class OAuth2Authentication
    {
        public bool Enabled { get; set; }
        public string ClientId { get; set; }
        public ProtectedString ClientSecret { get; set; }
        public string CallbackUrl { get; set; }
        public string AuthorizeUrl { get; set; }
        public string TokenUrl { get; set; }
        public string Scope { get; set; }
    }
}
