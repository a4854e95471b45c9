using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// Config class for Settings/General/ResendWebhookSettings.
    /// </summary>
    public class ResendWebhookSettings
    {
        /// <summary>
        /// Shall this ResendWebhook function be enabled/disabled globaly?
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Shall the user be able to change target URI from the UI?
        /// </summary>
        public bool EditableURI { get; set; }

        /// <summary>
        /// A list of propertyCategory/PropertyName that shall be extracted from context for ActiveMQ messages.
        /// </summary>
        public List<ResubmitContextValuesForActiveMQ> ExtractContextValues { get; set; }

        /// <summary>
        /// A List of WebHook enpoint configurations.
        /// </summary>
        public List<ResendWebhookSettings_WebHooks> Webhooks { get; set; }
    }

    /// <summary>
    /// WebHook endpoint configuration (one of many).
    /// </summary>
    public class ResendWebhookSettings_WebHooks
    {
        /// <summary>
        /// Is this endpoint enabled?
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The endpoint URI.
        /// </summary>
        public string URI { get; set; }

        /// <summary>
        /// Order for the endpoint (when using multiple).
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Authentication settings for the endpoint.
        /// </summary>
        public Authentication Authentication { get; set; }

        /// <summary>
        /// Is this webhook secured and using authentication?
        /// </summary>
        [JsonIgnore]
        public bool SecureWebhook
        {
            get
            {
                // SecureWebhook is true only when an Authentication object exists and its
                // Enabled is true.
                return this.Authentication != null && this.Authentication.Enabled;
            }
        }
    }

    #region Models

    /// <summary>
    /// Common Authentication.
    /// </summary>
    public class Authentication
    {
        /// <summary>
        /// Authentication is Enabled or Disabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Type of Athentication.
        /// </summary>
        public string Type { get; set; }
    }

    /// <summary>
    /// Authentication scheme keys.
    /// </summary>
    public static class AuthenticationTypes
    {
        /// <summary>
        /// OAuth/ClientCredentials key.
        /// </summary>
        public static readonly string OAuth = "client_credentials";

        /// <summary>
        /// Basic authentication key.
        /// </summary>
        public static readonly string Basic = "basic";
    }

    /// <summary>
    /// OAuth/Client Authentication.
    /// </summary>
    public class ClientCredentialsAuth : Authentication
    {
        public ClientCredentialsAuth()
        {
            // This sets the type key in the constructor so a new ClientCredentialsAuth always
            // reports the OAuth key "client_credentials".
            this.Type = AuthenticationTypes.OAuth;
        }

        /// <summary>
        /// The ClientID of the OAuth Client.
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// The Client Secret of the OAuth Client.
        /// </summary>
        public string ClientSecret { get; set; }

        /// <summary>
        /// The Entra ID OpenID Connect configuration URL
        /// pointing to the configuration of the Tenant.
        /// Sample: https://login.microsoftonline.com/{tenant-id}/v2.0/.well-known/openid-configuration
        /// </summary>
        public string OpenIdEndpointConfiguration { get; set; }

        /// <summary>
        /// The Scope for the OAuth Client
        /// </summary>
        public string Scope { get; set; }
    }

    /// <summary>
    /// Authentication with Username and Password.
    /// </summary>
    public class BasicAuth : Authentication
    {
        /// <summary>
        /// The Username used to Authenticate with.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// The Password used to Authenticate with.
        /// </summary>
        public string Password { get; set; }

        public BasicAuth()
        {
            // The constructor sets Type to "basic" for every new instance; a deserialised payload
            // that has its own Type value still replaces it afterwards.
            this.Type = AuthenticationTypes.Basic;
        }
    }

    #endregion
}
