/*
 * Holds the client id and secret read from the Authentication settings section, with the secret
 * marked [Protect].
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.Authorization.Authentication.SettingsModels;

[SettingsSection("Authentication", Order = 3)]
public class AuthenticationSettingsModel
{
    public string ClientId { get; set; }

    [Protect]
    public string ClientSecret { get; set; }
}
