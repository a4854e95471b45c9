namespace Gallerel.Core.McpServer.Models.Options;

/// <summary>Entra ID token validation options.</summary>
public sealed class AuthenticationOptions
{
    /// <summary>Whether Entra ID validation requires HTTPS for authentication metadata discovery. Defaults to <see langword="true" />.</summary>
    public bool RequireHttpsMetadata { get; set; } = true;

    /// <summary>Entra ID API audiences accepted by validation.</summary>
    public string[] Audiences { get; set; } = [];

    /// <summary>Entra ID scope prefix.</summary>
    public string ScopePrefix { get; set; } = string.Empty;

    /// <summary>Entra ID principals permitted by authorization.</summary>
    public string[] AllowedUsers { get; set; } = [];
}
