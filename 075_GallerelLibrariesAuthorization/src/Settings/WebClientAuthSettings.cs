/*
 * Adds web-client settings to the shared ones: scopes and client credentials default to empty,
 * while the correlation cookie defaults to SameSite None and a Secure flag matching the request.
 */
using System;
using Microsoft.AspNetCore.Http;

namespace Gallerel.Libraries.Authorization.Settings;

public class WebClientAuthSettings : AuthSettings
{
    public string[] Scopes { get; set; } = Array.Empty<string>();
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;
    public SameSiteMode? CorrelationCookieSameSite { get; set; } = SameSiteMode.None;
    public CookieSecurePolicy? CorrelationCookieSecure { get; set; } = CookieSecurePolicy.SameAsRequest;
}
