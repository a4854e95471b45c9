namespace Gallerel.Libraries.Authorization.Authentication;

/// <summary>
/// Represents the authentication type detected for a Gallerel API request.
/// </summary>
public enum GallerelAuthenticationType
{
    /// <summary>
    /// No authentication is present in the request.
    /// </summary>
    None = 0,

    /// <summary>
    /// Windows Authentication (NTLM/Kerberos) is detected.
    /// </summary>
    WindowsAuth = 1,

    /// <summary>
    /// OpenID Connect / OAuth 2.0 bearer token is detected.
    /// </summary>
    OpenId = 2
}
