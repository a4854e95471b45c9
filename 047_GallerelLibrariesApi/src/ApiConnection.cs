using System;

using Gallerel.Libraries.Models.Generic.Artifacts;

namespace Gallerel.Libraries.Api
{
    /// <summary>
    /// Default sends the key as an X-ApiKey header; ServiceBusRelay also signs a relay
    /// Authorization token.
    /// </summary>
    public enum ApiConnectionType
    {
        Default
        , ServiceBusRelay
    }

    /// <summary>
    /// Holds the base URI, the key and the request options; every constructor that takes values
    /// requires both URI and key.
    /// </summary>
    public class ApiConnection
    {
        private ApiKey xapiKey;
        private ApiConnectionType apiConnectionType;

        public ApiConnection()
        {
            this.UseDefaultCredentials = false;
        }

        /// <summary>
        /// Finds URI and X-ApiKey in the Connection string. 
        /// This constructor will fail if the two required fields are not found!
        /// </summary>
        /// <param name="connectionString"></param>
        /// <exception cref="ArgumentException"></exception>
        public ApiConnection(string connectionString)
        {
            this.UseDefaultCredentials = false;

            // Split on ';' so each "name=value" pair can be matched by its prefix; pairs with any
            // other name are ignored.
            var properties = connectionString.Split(';');

            foreach (var property in properties)
            {
                var propertyFixed = property.Trim();

                // Prefixes match without regard to case, so "uri=" and "URI=" both count; if a
                // name appears twice, the last one wins.
                if (propertyFixed.StartsWith("URI=", StringComparison.OrdinalIgnoreCase))
                {
                    // Substring(4) drops exactly the four characters of "URI=".
                    this.Uri = propertyFixed.Substring(4);
                }
                else if (propertyFixed.StartsWith("X-ApiKey=", StringComparison.OrdinalIgnoreCase))
                {
                    // Substring(9) drops exactly the nine characters of "X-ApiKey=".
                    this.XApiKey = (ApiKey)propertyFixed.Substring(9);
                }
            }

            if (this.Uri == null
                || this.XApiKey == null)
            {
                // If this happens the Configuration has NOT been properly configured
                throw new ArgumentException("ApiConnection requires a connection string with both URI and X-ApiKey");
            }

            if (!this.Uri.EndsWith("/"))
            {
                this.Uri += "/";
            }
        }

        /// <summary>
        /// Creates an Instance and requires both URI and X-ApiKey to be assigned!
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="xApiKey"></param>
        /// <exception cref="ArgumentException"></exception>
        public ApiConnection(string uri, string xApiKey)
        {
            this.UseDefaultCredentials = false;

            this.XApiKey = (ApiKey)xApiKey;
            this.Uri = uri;

            if (this.Uri == null
                || this.XApiKey == null)
            {
                throw new ArgumentException("ApiConnection requires that both URI and X-ApiKey are set");
            }

            if (!this.Uri.EndsWith("/"))
            {
                this.Uri += "/";
            }
        }

        public ApiConnection(Artifact artifact)
        {
            this.UseDefaultCredentials = false;

            this.XApiKey = artifact.XApiKey;
            this.Uri = artifact.Uri;

            if (this.Uri == null
                || this.XApiKey == null)
            {
                throw new ArgumentException("ApiConnection requires that both URI and X-ApiKey are set");
            }

            if (!this.Uri.EndsWith("/"))
            {
                this.Uri += "/";
            }
        }

        /// <summary>
        /// URI to the API
        /// </summary>
        public string Uri
        {
            get; set;
        }

        /// <summary>
        /// API Key for authentication
        /// </summary>
        public ApiKey XApiKey
        {
            get => this.xapiKey;

            // Each assignment works out the connection type again, so changing the key can switch
            // between Default and relay mode.
            set
            {
                this.xapiKey = value;

                this.apiConnectionType = ApiConnectionType.Default;

                // A key whose text contains "AuthenticationKey" is read as a relay token made of
                // several named values.
                if (this.xapiKey != null && this.xapiKey.ToString().IndexOf("AuthenticationKey", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    this.apiConnectionType = ApiConnectionType.ServiceBusRelay;
                }
            }
        }

        /// <summary>
        /// Time to wait for a response in seconds. If no value is defined, the default value will be set (120 seconds).
        /// </summary>
        public int? Timeout
        {
            get; set;
        }

        public bool UseDefaultCredentials
        {
            get; set;
        }

        public ApiConnectionType ConnectionType
        {
            get { return this.apiConnectionType; }
        }

        public override string ToString()
        {
            return $"Uri={this.Uri};X-ApiKey={this.XApiKey}";
        }

        /// <summary>
        /// The new key is a GUID string, so the connection type always goes back to Default.
        /// </summary>
        public void GenerateNewXApiKey()
        {
            this.XApiKey = (ApiKey)Guid.NewGuid().ToString();
        }
    }
}
