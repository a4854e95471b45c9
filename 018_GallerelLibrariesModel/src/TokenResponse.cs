/*
 * Maps the token endpoint's snake_case JSON fields, such as access_token, onto PascalCase
 * properties through Newtonsoft.Json attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model
{
    /// <summary>
    /// OAuth 2.0 token response
    /// </summary>
    public class TokenResponse
    {
        [Newtonsoft.Json.JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [Newtonsoft.Json.JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Token lifetime as a whole number of seconds.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [Newtonsoft.Json.JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [Newtonsoft.Json.JsonProperty("scope")]
        public string Scope { get; set; }
    }
}
