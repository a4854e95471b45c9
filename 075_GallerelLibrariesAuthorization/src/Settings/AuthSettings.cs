/*
 * Base auth settings shared by the API and web-client settings: HTTPS metadata is required by
 * default, redirects default to the root path, and the callback to /signin-oidc.
 */
namespace Gallerel.Libraries.Authorization.Settings;

public class AuthSettings
{
    public bool RequireHttpsMetadata { get; set; } = true;

    public string AccessDeniedPath { get; set; } = "/";

    public string SignedOutRedirectUri { get; set; } = "/";

    public string SignedOutCallbackPath { get; set; } = "/";

    public string CallbackPath { get; set; } = "/signin-oidc";
}
