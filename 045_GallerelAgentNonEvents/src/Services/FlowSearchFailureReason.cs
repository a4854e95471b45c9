namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Structured classification of a FlowSearch read-path failure.
/// </summary>
public enum FlowSearchFailureReason
{
    /// <summary>
    /// The configured Gallerel hostname could not be resolved.
    /// </summary>
    HostNameNotResolved,

    /// <summary>
    /// The read request did not reach an HTTP response.
    /// </summary>
    ConnectionFailed,

    /// <summary>
    /// Gallerel rejected the request as unauthorized.
    /// </summary>
    Unauthorized,

    /// <summary>
    /// The OAuth 2.0 client-credentials token request itself failed.
    /// </summary>
    OAuthTokenRequestFailed,

    /// <summary>
    /// Gallerel rejected the authenticated request as forbidden.
    /// </summary>
    Forbidden,

    /// <summary>
    /// Gallerel requires a Referer header for the read request.
    /// </summary>
    RefererRequired,

    /// <summary>
    /// The requested Gallerel endpoint could not be found.
    /// </summary>
    NotFound,

    /// <summary>
    /// The configured LogView URL is not valid for FlowSearch.Search.
    /// </summary>
    LogViewPageUrl,

    /// <summary>
    /// FlowSearch.TryGetSearchJson did not return a parsed JObject.
    /// </summary>
    MissingSearchJson,

    /// <summary>
    /// The configured monthly interval day is outside the supported calendar days.
    /// </summary>
    InvalidMonthlyIntervalDay,

    /// <summary>
    /// The computed search time span is invalid.
    /// </summary>
    InvalidSearchTimeSpan,

    /// <summary>
    /// The configured interval time could not be parsed.
    /// </summary>
    InvalidIntervalTime,

    /// <summary>
    /// The configured sliding window span could not be parsed.
    /// </summary>
    InvalidSlidingWindowTimeSpan,

    /// <summary>
    /// The Windows-impersonation settings (Impersonation.Username and
    /// Impersonation.Password) are missing or incomplete at request build
    /// time.
    /// </summary>
    ImpersonationSettingsIncomplete,

    /// <summary>
    /// The OAuth 2.0 client-credentials settings (TenantId, ClientId,
    /// ClientSecret and Scope) are missing or incomplete at request build
    /// time.
    /// </summary>
    OAuth2SettingsIncomplete,

    /// <summary>
    /// The Log View's time interval configuration decides the searched window (a preset is
    /// selected, or detailed time search is not allowed), not the agent.
    /// </summary>
    PresetTimeInterval
}
