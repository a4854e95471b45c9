/*
 * Maps the properties of an API Management API to and from JSON through Newtonsoft.Json
 * attributes, together with nested contracts for subscription key parameter names and OAuth2 or
 * OpenID authentication settings. Each property is bound to its camelCase JSON key by name. The
 * apiVersionSet property alone goes through a private converter that turns whatever token it finds
 * into a string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices
{
	public class APIProperties
	{
		[JsonProperty("apiRevision")]
		public string ApiRevision { get; set; }

		[JsonProperty("apiRevisionDescription")]
		public string ApiRevisionDescription { get; set; }

		[JsonProperty("apiVersion")]
		public string ApiVersion { get; set; }

		[JsonProperty("apiVersionDescription")]
		public string ApiVersionDescription { get; set; }

		/// <summary>
		/// Kept as a raw string; a JSON object at this key is kept as its JSON text.
		/// </summary>
		[JsonProperty("apiVersionSet")]
		[JsonConverter(typeof(RawJsonStringConverter))]
		public string ApiVersionSet { get; set; }

		/// <summary>
		/// Lets a string property accept any JSON token. Strings pass through unchanged, null stays
		/// null, and objects, arrays or other scalars are re-serialized as compact JSON text.
		/// </summary>
		private class RawJsonStringConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(string);
			}

			/// <summary>
			/// Example: {"id": "x"} at this key becomes the string {"id":"x"} with whitespace
			/// removed, and the number 5 becomes "5".
			/// </summary>
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType == JsonToken.Null)
					return null;
				if (reader.TokenType == JsonToken.String)
					return (string)reader.Value;
				// JToken.Load consumes the whole token, nested children included, so the reader is
				// left past the value as the serializer expects.
				return JToken.Load(reader).ToString(Formatting.None);
			}

			/// <summary>
			/// Writes the stored text back as a JSON string, so an object that was read in comes
			/// out as a quoted string rather than as the object.
			/// </summary>
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				writer.WriteValue((string)value);
			}
		}

		[JsonProperty("apiVersionSetId")]
		public string ApiVersionSetId { get; set; }

        [JsonProperty("authenticationSettings")]
        public AuthenticationSettingsContract AuthenticationSettings { get; set; }

        [JsonProperty("description")]
		public string Description { get; set; }

		[JsonProperty("displayName")]
		public string DisplayName { get; set; }

		/// <summary>
		/// Bool properties such as this one stay false when their key is absent from the JSON.
		/// </summary>
		[JsonProperty("isCurrent")]
		public bool IsCurrent { get; set; }

		[JsonProperty("isOnline")]
		public bool IsOnline { get; set; }

		[JsonProperty("path")]
		public string Path { get; set; }

		/// <summary>
		/// Stays null when the key is absent; no empty list is created.
		/// </summary>
		[JsonProperty("protocols")]
        public List<string> Protocols { get; set; }

		[JsonProperty("serviceUrl")]
		public string ServiceUrl { get; set; }

		[JsonProperty("sourceApiId")]
		public string SourceApiId { get; set; }

        [JsonProperty("subscriptionKeyParameterNames")]
        public SubscriptionKeyParameterNamesContract SubscriptionKeyParameterNames { get; set; }

        [JsonProperty("subscriptionRequired")]
		public bool SubscriptionRequired { get; set; }
	}

    public class SubscriptionKeyParameterNamesContract
    {
	    [JsonProperty("header")]
	    public string Header { get; set; }

	    [JsonProperty("query")]
	    public string Query { get; set; }
    }

    public class AuthenticationSettingsContract
    {
	    [JsonProperty("oAuth2")]
	    public OAuth2AuthenticationSettingsContract OAuth2 { get; set; }

	    [JsonProperty("openid")]
	    public OpenIdAuthenticationSettingsContract OpenId { get; set; }
    }

    public class OAuth2AuthenticationSettingsContract
    {
	    [JsonProperty("authorizationServerId")]
	    public string AuthorizationServerId { get; set; }

	    [JsonProperty("scope")]
	    public string Scope { get; set; }
    }

    public class OpenIdAuthenticationSettingsContract
    {
	    [JsonProperty("bearerTokenSendingMethods")]
	    public List<string> BearerTokenSendingMethods { get; set; }

	    [JsonProperty("openidProviderId")]
	    public string OpenIdProviderId { get; set; }
    }
}
