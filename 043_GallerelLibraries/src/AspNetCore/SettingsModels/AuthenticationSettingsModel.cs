using Microsoft.AspNetCore.Http;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.AspNetCore.SettingsModels;

/// <summary>
///     Model for storing Authentication setting definitions in AppSettings.json file.
/// </summary>
[SettingsSection("Authentication", Order = 10)]
public class AuthenticationSettingsModel
{
    /// <summary>
    ///     Gets or sets the Authentication Scopes settings for Active Directory Federation Services (ADFS) for securing access to the REST API.
    /// </summary>
    public string[] Scopes { get; set; } = [];

    /// <summary>
    ///     Gets or sets the Authentication ClientId settings for Active Directory Federation Services (ADFS) for securing access to the REST API.
    /// </summary>
    public string ClientId { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the Authentication ClientSecret settings for Active Directory Federation Services (ADFS) for securing access to the REST API.
    /// </summary>
    [Protect]
    public string ClientSecret { get; set; } = string.Empty;

    /// <summary>
    ///     Gets or sets the Authentication CorrelationCookieSameSite settings for Active Directory Federation Services (ADFS) for securing access to the REST API.
    /// </summary>
    public SameSiteMode? CorrelationCookieSameSite { get; set; } = SameSiteMode.None;

    /// <summary>
    ///     Gets or sets the Authentication CorrelationCookieSecure settings for Active Directory Federation Services (ADFS) for securing access to the REST API.
    /// </summary>
    public CookieSecurePolicy? CorrelationCookieSecure { get; set; } = CookieSecurePolicy.SameAsRequest;

    /// <summary>
    ///     Gets or sets the Authentication RequireHttpsMetadata settings for Active Directory Federation Services (ADFS) for securing access to the REST API.
    /// </summary>
    public bool RequireHttpsMetadata { get; set; } = true;

    /// <summary>
    ///     Gets or sets the Authentication AccessDeniedPath settings for Active Directory Federation Services (ADFS) for securing access to the REST API.
    /// </summary>
    public string AccessDeniedPath { get; set; } = "/";

    /// <summary>
    ///     Gets or sets the Authentication SignedOutRedirectUri settings for Active Directory Federation Services (ADFS) for securing access to the REST API.
    /// </summary>
    public string SignedOutRedirectUri { get; set; } = "/";

    /// <summary>
    ///     Gets or sets the Authentication SignedOutCallbackPath settings for Active Directory Federation Services (ADFS) for securing access to the REST API.
    /// </summary>
    public string SignedOutCallbackPath { get; set; } = "/";

    /// <summary>
    ///     Gets or sets the Authentication CallbackPath settings for Active Directory Federation Services (ADFS) for securing access to the REST API.
    /// </summary>
    public string CallbackPath { get; set; } = "/signin-oidc";

    /// <summary>
    ///     Gets or sets the Authentication Audiences settings for Active Directory Federation Services (ADFS) for securing access to the REST API.
    /// </summary>
    public string[] Audiences { get; set; } = [];
}
