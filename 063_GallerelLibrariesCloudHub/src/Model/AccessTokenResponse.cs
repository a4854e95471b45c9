/*
 * Holds the token endpoint's JSON reply for GetToken, which uses AccessToken and treats a missing
 * or blank value as failure.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.CloudHub.Model;

public class AccessTokenResponse
{
    /// <summary>
    /// NullValueHandling.Ignore skips JSON nulls, leaving the property at its default of null.
    /// </summary>
    [JsonProperty(PropertyName = "access_token", NullValueHandling = NullValueHandling.Ignore)]
    public string? AccessToken { get; set; }

    [JsonProperty(PropertyName = "token_type", NullValueHandling = NullValueHandling.Ignore)]
    public string? TokenType { get; set; }

    [JsonProperty(PropertyName = "redirectUrl", NullValueHandling = NullValueHandling.Ignore)]
    public string? RedirectUrl { get; set; }

    [JsonProperty(PropertyName = "expires_in", NullValueHandling = NullValueHandling.Ignore)]
    public long? ExpiresIn { get; set; }

    [JsonProperty(PropertyName = "refresh_token", NullValueHandling = NullValueHandling.Ignore)]
    public string? RefreshToken { get; set; }
}
