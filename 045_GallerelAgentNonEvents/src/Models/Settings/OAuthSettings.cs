/*
 * Client credentials for requesting an OAuth token; ClientSecret carries the Protect attribute,
 * and Scope may be omitted.
 */
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.NonEvents.Models.Settings;

public class OAuthSettings
{
    public string TokenUrl { get; set; }
    public string ClientId { get; set; }

    [Protect]
    public string ClientSecret { get; set; }

    public string? Scope { get; set; }
}
