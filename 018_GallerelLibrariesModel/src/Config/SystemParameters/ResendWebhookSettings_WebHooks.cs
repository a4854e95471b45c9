/*
 * Defines the settings for resending messages to webhooks, each with an optional credential
 * object, together with the JSON converter that stores those credentials. Authentication is
 * polymorphic: AuthenticationConverter reads the Type text to build a BasicAuth or a
 * ClientCredentialsAuth. It passes the password or client secret through encrypt and decrypt
 * delegates supplied by whoever creates the converter. IsEncryptionNeeded checks whether a stored
 * secret already contains a given thumbprint. ResubmitContextValuesForActiveMQ entries hold a
 * pattern and a group number kept alongside the webhooks.
 */
using Gallerel.Libraries.Model.Config.Types;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    using global::System.Collections.Generic;

    /// <summary>
    /// Top-level settings object; both lists start null and stay null when they are absent from the
    /// JSON.
    /// </summary>
    public class ResendWebhookSettings
    {
        public bool Enabled { get; set; }

        public bool EditableURI { get; set; }



        /// <summary>
        /// Extract properties/Context properties from XML or Interchange and inject into header.
        /// </summary>
        public List<ResubmitContextValuesForActiveMQ> ExtractContextValues { get; set; }

        /// <summary>
        /// Authentication values need AuthenticationConverter to come back as BasicAuth or
        /// ClientCredentialsAuth; FromStoredJson and ToStoredJson always supply it.
        /// </summary>
        public List<ResendWebhookSettings_WebHooks> Webhooks { get; set; }

        /// <summary>
        /// Parses the stored JSON value, using the webhook authentication converter.
        /// </summary>
        /// <param name="json">The stored JSON value; null when nothing is configured.</param>
        /// <returns>The parsed settings, or null when json is empty.</returns>
        public static ResendWebhookSettings FromStoredJson(string json)
        {
            // Blank input returns null rather than an empty settings object, and the JSON literal
            // null also ends up null, so callers must handle null.
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            // Any exception from the converter, such as one for an unknown authentication Type,
            // reaches the caller; nothing is caught here.
            return JsonConvert.DeserializeObject<ResendWebhookSettings>(json, StoredSettings());
        }

        /// <summary>
        /// Renders the stored JSON value, using the webhook authentication converter.
        /// </summary>
        /// <returns>The formatted JSON to store.</returns>
        public string ToStoredJson()
        {
            // Output is indented. Each Authentication is written by the converter, which always
            // emits Enabled and Type first so the value can be read back.
            return JsonConvert.SerializeObject(this, Formatting.Indented, StoredSettings());
        }

        /// <summary>
        /// Serializer settings for the stored JSON value. The protect/unprotect pair is a no-op,
        /// so authentication secrets are read and written as stored.
        /// </summary>
        /// <returns>The configured serializer settings.</returns>
        private static JsonSerializerSettings StoredSettings()
        {
            // A new settings object with a new converter is built on every call, so nothing is
            // shared between parses.
            return new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>
                {
                    new AuthenticationConverter(s => global::System.Threading.Tasks.Task.FromResult(s), s => global::System.Threading.Tasks.Task.FromResult(s))
                }
            };
        }
    }

    /// <summary>
    /// One webhook target; SecureWebhook is computed from Authentication and is not written to
    /// JSON.
    /// </summary>
    public class ResendWebhookSettings_WebHooks
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Name of this webhook.
        /// Recommended that you add a name of this webhook!
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// A description of imtent.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// URI for sending POST message with updated context - to reprocess the message and update Gallerel Log.
        /// </summary>
        public string URI { get; set; }

        /// <summary>
        /// Display order in UI.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Declared as the base type; the converter turns it into BasicAuth or
        /// ClientCredentialsAuth based on the stored Type text.
        /// </summary>
        public Authentication Authentication { get; set; }

        /// <summary>
        /// SecureWebhook when authentication is set.
        /// </summary>
        [JsonIgnore]
        public bool SecureWebhook
        {
            get
            {
                // True only when an Authentication object is present and its Enabled flag is true.
                return this.Authentication != null && this.Authentication.Enabled;
            }
        }

        /// <summary>
        /// Compares two webhook URIs. Absolute URIs are compared via <see cref="Uri.Compare"/>
        /// on their escaped absolute form, ignoring case; other values are compared ordinally.
        /// </summary>
        /// <param name="a">First URI.</param>
        /// <param name="b">Second URI.</param>
        /// <returns>True when the URIs identify the same webhook endpoint.</returns>
        public static bool IsSameUri(string a, string b)
        {
            // Both values must parse as absolute URIs; if either fails, for example a relative
            // path, the fallback below is used for the pair.
            if (Uri.TryCreate(a, UriKind.Absolute, out var first)
                && Uri.TryCreate(b, UriKind.Absolute, out var second))
            {
                return Uri.Compare(first, second, UriComponents.AbsoluteUri, UriFormat.UriEscaped, StringComparison.OrdinalIgnoreCase) == 0;
            }

            // The fallback is exact and case-sensitive, and a null first value always gives false,
            // even when both values are null.
            return a != null && string.Equals(a, b, StringComparison.Ordinal);
        }

    }

    /// <summary>
    /// Base class to manage how webhook call supports authentication.
    /// </summary>
    public class Authentication
    {
        /// <summary>
        /// Enabled authentication for this webhook.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// What kind of authentication.
        /// Only supports types in AuthenticationTypes.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The secret is stored protected (the update service protects it when it saves the parameter).
        /// </summary>
        public bool Protected { get; set; }
    }

    /// <summary>
    /// Defines known authentication types.
    /// Used to support different authentication types.
    /// </summary>
    public static class AuthenticationTypes
    {
        /// <summary>
        /// Client Credential Grant with OAuth - for now only supports OAuth -https://developer.okta.com/blog/2018/04/03/client-credentials-with-spring-security-and-oauth2.
        /// You provide an Authentication endpoint, ClientId and ClientSecret
        /// Then a bearer token is included when calling webhook endpoint.
        /// https://auth0.com/docs/authorization/configure-silent-authentication
        /// </summary>
        public static readonly string OAuth = "client_credentials";

        /// <summary>
        /// Use Basic authentication to call webhook endpoint.
        /// You provide username and password that will be used.
        /// </summary>
        public static readonly string Basic = "basic";
    }

    /// <summary>
    /// Properties for OAuth authentication for webhook.
    /// </summary>
    public class ClientCredentialsAuth : Authentication
    {
        /// <summary>
        /// OAuth authorization.
        /// </summary>
        public ClientCredentialsAuth()
        {
            // The constructor sets Type, but the setter stays public. WriteJson picks its branch
            // by Type and then casts, so Type must match the runtime class.
            this.Type = AuthenticationTypes.OAuth;
        }

        /// <summary>
        /// OAuth ClientID
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// OAuth Client secret.
        /// </summary>
        public string ClientSecret { get; set; }

        /// <summary>
        /// OpenID endpoint configuration with token url.
        /// </summary>
        public string OpenIdEndpointConfiguration { get; set; }

        /// <summary>
        /// Optional OAuth scope.
        /// </summary>
        public string Scope { get; set; }
    }

    /// <summary>
    /// Properties for basic authentication for webhook.
    /// </summary>
    public class BasicAuth : Authentication
    {
        /// <summary>
        /// Basic Authentication.
        /// </summary>
        public BasicAuth()
        {
            // As with the OAuth constructor, a new BasicAuth is written under the "basic" branch.
            this.Type = AuthenticationTypes.Basic;
        }

        /// <summary>
        /// Username for Basic Authentication.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password for Basic Authentication.
        /// </summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// Support new expandable Authentication with abstract Authentication class.
    /// Here we have custom conversation when read/write - matching who we read/write information.
    /// </summary>
    public class AuthenticationConverter : JsonConverter
    {
        /// <summary>
        /// Handle encryption
        /// </summary>
        private Func<string, global::System.Threading.Tasks.Task<string>> _encrypt;

        /// <summary>
        /// Handle decryption
        /// </summary>
        private Func<string, global::System.Threading.Tasks.Task<string>> _decrypt;

        /// <summary>
        /// We need functions for encrypt/decrypt passwords.
        /// </summary>
        /// <param name="encrypt"></param>
        /// <param name="decrypt"></param>
        public AuthenticationConverter(Func<string, global::System.Threading.Tasks.Task<string>> encrypt, Func<string, global::System.Threading.Tasks.Task<string>> decrypt)
        {
            // Both delegates are stored as given and are called synchronously during each read or
            // write.
            _encrypt = encrypt;
            _decrypt = decrypt;
        }

        /// <summary>
        /// Indicate we only use this for Authentication property.
        /// Because of complexit of child class.
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(Type objectType)
        {
            // Only Authentication and its direct subclasses match, because BaseType looks one
            // level up; typeof(BasicAuth).BaseType is Authentication, so BasicAuth is handled.
            return objectType == typeof(Authentication) || objectType.BaseType == typeof(Authentication);
        }

        /// <summary>
        /// After reading from database, we need to decrypt.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null property becomes a null Authentication without calling either delegate.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Loads the whole object so fields can be read in any order; property names are
            // matched case-sensitively.
            var jObject = Newtonsoft.Json.Linq.JObject.Load(reader);

            // A missing, null or empty Type yields null, so such credentials are dropped on read
            // rather than rejected.
            if (!jObject.TryGetValue(nameof(Authentication.Type), out Newtonsoft.Json.Linq.JToken targetValue) || targetValue.Type == Newtonsoft.Json.Linq.JTokenType.Null || string.IsNullOrEmpty(targetValue.Value<string>()))
            {
                return null;
            }

            // Read again as a string so it can be compared with the known type constants below.
            var authType = jObject[nameof(Authentication.Type)].Value<string>();

            if (authType == AuthenticationTypes.OAuth)
            {
                // The secret is decrypted only when it is not blank; a missing or whitespace
                // secret is kept as read.
                var clientSecretEncrypted = jObject.Value<string>(nameof(ClientCredentialsAuth.ClientSecret));

                if (!string.IsNullOrWhiteSpace(clientSecretEncrypted))
                {
                    // Blocks on the task with GetAwaiter().GetResult(), so decryption finishes
                    // before the object is built.
                    clientSecretEncrypted = _decrypt(clientSecretEncrypted).GetAwaiter().GetResult();
                }

                // Missing fields become null, and a missing or null Enabled becomes false.
                return new ClientCredentialsAuth
                {
                    // Base class
                    Enabled = jObject.Value<bool?>(nameof(Authentication.Enabled)) ?? false,

                    ClientId = jObject.Value<string>(nameof(ClientCredentialsAuth.ClientId)),
                    ClientSecret = clientSecretEncrypted,
                    OpenIdEndpointConfiguration = jObject.Value<string>(nameof(ClientCredentialsAuth.OpenIdEndpointConfiguration)),
                    Scope = jObject.Value<string>(nameof(ClientCredentialsAuth.Scope))
                };
            }

            // Type comparisons are exact and case-sensitive, so "Basic" does not match and falls
            // through to the exception.
            if (authType == AuthenticationTypes.Basic)
            {
                var passwordEncrypted = jObject.Value<string>(nameof(BasicAuth.Password));

                if (!string.IsNullOrWhiteSpace(passwordEncrypted))
                {
                    passwordEncrypted = _decrypt(passwordEncrypted).GetAwaiter().GetResult();
                }

                return new BasicAuth
                {
                    // Base class
                    Enabled = jObject.Value<bool?>(nameof(Authentication.Enabled)) ?? false,

                    Username = jObject.Value<string>(nameof(BasicAuth.Username)),
                    Password = passwordEncrypted,
                };
            }

            // Any other Type, for example "apikey", aborts the whole deserialization, unlike a
            // missing Type, which is tolerated.
            throw new Exception($"Unknown authentication type '{authType}'.");
        }

        /// <summary>
        /// Before writing/saving to database, we need to encrypt.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null Authentication is written as JSON null, which ReadJson turns back into null.
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var authentication = value as Authentication;

            // Enabled and Type go first, and the type-specific fields follow under the same names
            // ReadJson looks up, so the output reads back as the same class.
            writer.WriteStartObject();

            writer.WritePropertyName(nameof(Authentication.Enabled));
            writer.WriteValue(authentication.Enabled);

            writer.WritePropertyName(nameof(Authentication.Type));
            writer.WriteValue(authentication.Type);

            // Branches on the Type text, not on the runtime class.
            if (authentication.Type == AuthenticationTypes.OAuth) // Map properties to client_credential type.
            {
                var clientCredential = value as ClientCredentialsAuth;

                writer.WritePropertyName(nameof(clientCredential.ClientId));
                writer.WriteValue(clientCredential.ClientId);

                writer.WritePropertyName(nameof(clientCredential.ClientSecret));
                // The secret is passed to the encrypt delegate as it is, including null or empty
                // values, and the delegate's result is what gets written.
                var clientSecret = _encrypt(clientCredential.ClientSecret).GetAwaiter().GetResult();
                writer.WriteValue(clientSecret);

                writer.WritePropertyName(nameof(clientCredential.OpenIdEndpointConfiguration));
                writer.WriteValue(clientCredential.OpenIdEndpointConfiguration);

                writer.WritePropertyName(nameof(clientCredential.Scope));
                writer.WriteValue(clientCredential.Scope);
            }
            else if (authentication.Type == AuthenticationTypes.Basic) // Map properties to basic type.
            {
                // The cast relies on Type matching the runtime class, as the BasicAuth constructor
                // sets it.
                var basicAuth = value as BasicAuth;

                writer.WritePropertyName(nameof(basicAuth.Username));
                writer.WriteValue(basicAuth.Username);


                writer.WritePropertyName(nameof(basicAuth.Password));
                // As with the client secret, the password goes through the encrypt delegate before
                // it is written.
                var password = _encrypt(basicAuth.Password).GetAwaiter().GetResult();
                writer.WriteValue(password);
            }
            else
            {
                // The object has already been opened, so the writer is left inside an unfinished
                // object when this throws.
                throw new Exception($"Unknown authentication type '{authentication.Type}'.");
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Finds out if anything that needs encryption.
        /// Anything is not encrypted with certificate, must be encrypted.
        /// </summary>
        /// <param name="thumbprint"></param>
        /// <param name="auth"></param>
        /// <returns></returns>
        public static async global::System.Threading.Tasks.Task<bool> IsEncryptionNeeded(string thumbprint, Authentication auth)
        {
            // True when the client secret is not null and does not contain the thumbprint. A null
            // secret makes the comparison null rather than false, so it reports no encryption
            // needed.
            if (auth.Type == AuthenticationTypes.OAuth && (auth as ClientCredentialsAuth)?.ClientSecret?.Contains(thumbprint) == false)
            {
                return true;
            }

            // The same rule applies to the basic password: "p" with thumbprint "AB12" gives true,
            // and a null password gives false.
            if (auth.Type == AuthenticationTypes.Basic && (auth as BasicAuth)?.Password?.Contains(thumbprint) == false)
            {
                return true;
            }

            // Any other Type, including an unknown one, reports that no encryption is needed.
            return false;
        }
    }

    /// <summary>
    /// Holds extract key information from context metadata to support resubmitting of message.
    /// </summary>
    public class ResubmitContextValuesForActiveMQ
    {
        /// <summary>
        /// Messages types that should extract the context values. If this is empty, be extracted for all message types.
        /// </summary>
        public List<int> MessageTypeIds { get; set; }

        /// <summary>
        /// RegEx to pick out information from Xml document.
        /// </summary>
        public string KeyRegEx { get; set; }

        /// <summary>
        /// RegEx GroupNumber with data we want to extract.
        /// </summary>
        public int KeyGroup { get; set; }
    }
}
