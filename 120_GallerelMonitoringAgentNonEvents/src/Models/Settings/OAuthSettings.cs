using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.Libraries.Models.Generic.Base.Interfaces;

namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
{
    /// <summary>
    /// Token endpoint and client credentials for OAuth. The secret is held as a ProtectedString.
    /// </summary>
    public class OAuthSettings
    {
        /// <summary>
        /// This is the url that identification server listens to
        /// </summary>
        public string TokenUrl { get; set; }
        
        /// <summary>
        /// This is the identifier that we registered when we set up the identification server
        /// </summary>
        public string ClientId { get; set; }
        
        /// <summary>
        /// Protected String
        /// </summary>
        public ProtectedString ClientSecret { get; set; }

        /// <summary>
        /// "The scope to request, defaults to none."
        /// </summary>
        public string Scope { get; set; }
    }
}
