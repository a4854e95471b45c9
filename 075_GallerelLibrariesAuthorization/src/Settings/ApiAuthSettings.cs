/*
 * Extends the shared auth settings with the accepted audiences, empty unless configured.
 */
using System;

namespace Gallerel.Libraries.Authorization.Settings;

public class ApiAuthSettings : AuthSettings
{
    public string[] Audiences { get; set; } = Array.Empty<string>();
}
