namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Enumeration representing the type or authentication to use when accessing Gallerels central database.
/// </summary>
public enum AuthenticationType
{
    /// <summary>
    /// Use the service account to access the Gallerel central database.
    /// </summary>
    ServiceAccount,

    /// <summary>
    /// Attempts to Impersonate the service account, which will be used to access the Gallerel central database.
    /// </summary>
    WindowsImpersonation,

    /// <summary>
    /// Acquires an Entra ID access token using the OAuth 2.0 client credentials
    /// grant and calls the view's endpoint with an Authorization: Bearer header.
    /// </summary>
    OAuth2ClientCredentials,
}
