using Gallerel.Agent.Core;

namespace Gallerel.Agent.PickupService.Core.Models;

/// <summary>
/// Log Api configuration.
/// </summary>
public class LogApi
{
    private string _logApiUri;

    /// <summary>
    /// Setting Log API Base URL uri for REST API.
    /// </summary>
    /// <value>
    /// The log API URI.
    /// </value>
    public string LogApiBaseUrl
    {
        get
        {
            // Null, empty or blank values are returned as stored, so an unset URL stays unset
            // instead of becoming "/".
            if (string.IsNullOrWhiteSpace(_logApiUri))
            {
                return _logApiUri;
            }

            // A base URI without a trailing slash loses its last segment when relative paths are
            // resolved against it. For example, "logs/api" reads back as "logs/api/".
            if (!_logApiUri.EndsWith('/'))
            {
                return _logApiUri + "/";
            }

            return _logApiUri;
        }
        set
        {
            // The raw value is stored as given. The slash is added only on read.
            _logApiUri = value;
        }
    }

    /// <summary>
    /// Log Api Is Protected, using Cloud Server.
    /// </summary>
    /// <value>
    ///   <c>true</c> if [Log Api Is Protected]; otherwise, <c>false</c>.
    /// </value>
    public bool LogApiIsProtected { get; set; }

    /// <summary>
    /// Client ID for OAuth2.
    /// </summary>
    /// <value>
    /// The client id.
    /// </value>
    public string ClientId { get; set; } = string.Empty;

    /// <summary>
    /// Client Secret for OAuth2.
    /// </summary>
    /// <value>
    /// The client secret.
    /// </value>
    [Protect]
    public string ClientSecret { get; set; } = string.Empty;

    /// <summary>
    /// Scope for OAuth2.
    /// </summary>
    /// <value>
    /// The scope.
    /// </value>
    public string Scope { get; set; } = string.Empty;

    /// <summary>
    /// Token Endpoint for Identity Provider.
    /// </summary>
    /// <value>
    /// The idp token endpoint.
    /// </value>
    public string IdpTokenEndpoint { get; set; } = string.Empty;
}
