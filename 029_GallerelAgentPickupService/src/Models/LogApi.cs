using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService.Models;

/// <summary>
/// Configuration settings for the LogApi client.
/// </summary>
public class LogApi
{
    private string _logApiUri;

    /// <summary>
    /// Base URL for the LogApi API endpoints
    /// </summary>
    public string LogApiBaseUrl
    {
        get
        {
            // A null, empty or whitespace value is returned unchanged, so it never becomes a lone
            // "/".
            if (string.IsNullOrWhiteSpace(_logApiUri))
                return _logApiUri;

            // The trailing slash is added when the value is read, so "api" comes back as "api/"
            // while the stored value stays as set.
            if (!_logApiUri.EndsWith('/'))
            {
                return _logApiUri + "/";
            }

            return _logApiUri;
        }
        // The raw value is stored unchanged, and the getter normalizes it on every read.
        set { _logApiUri = value; }
    }

    public bool LogApiIsProtected { get; set; }

    /// <summary>
    /// IdentityServer client ID for OAuth2 authentication
    /// </summary>
    public string ClientId { get; set; } = string.Empty;

    /// <summary>
    /// IdentityServer client secret for OAuth2 authentication.
    /// This value is protected and may be encrypted in settings files.
    /// </summary>
    [Protect]
    public string ClientSecret { get; set; } = string.Empty;

    /// <summary>
    /// OAuth2 scope for LogApi access
    /// </summary>
    public string Scope { get; set; } = string.Empty;

    /// <summary>
    /// OAuth2 token endpoint URL
    /// </summary>
    public string IdpTokenEndpoint { get; set; } = string.Empty;

    /// <summary>
    /// Whether to use the LogApi URL or not.
    /// </summary>
    public bool UseLogApiUrl { get; set; } = true;
}
