using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Core.McpServer.Models.Options;

/// <summary>The <c>Authentication</c> section for this package, carrying the Entra ID options of <c>AuthenticationOptions</c>.</summary>
[SettingsSection("Authentication", Order = 370)]
public class McpAuthenticationSettingsModel
{
    /// <summary>Whether Entra ID validation requires HTTPS for authentication metadata discovery; <c>null</c> when not set.</summary>
    public bool? RequireHttpsMetadata { get; set; }

    /// <summary>Entra ID API audiences accepted by validation.</summary>
    public string[]? Audiences { get; set; }

    /// <summary>Entra ID scope prefix.</summary>
    public string? ScopePrefix { get; set; }

    /// <summary>Entra ID principals permitted by authorization.</summary>
    public string[]? AllowedUsers { get; set; }
}
