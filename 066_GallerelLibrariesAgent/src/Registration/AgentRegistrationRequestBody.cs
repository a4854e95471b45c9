using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Agent.Registration;

/// <summary>
/// Request body for registering/upserting an Agent resource in Gallerel.
/// </summary>
public sealed class AgentRegistrationRequestBody
{
    /// <summary>
    /// Default authentication key used by Agent instances when no explicit key is configured.
    /// </summary>
    public const string DefaultAuthenticationKey = "00000000-0000-0000-0000-000000000000";

    /// <summary>
    /// Gets the resource name (Agent computer name used as the resource registration name).
    /// </summary>
    [Required]
    public required string Name { get; init; }

    /// <summary>
    /// Gets an optional resource description.
    /// Agents typically send <see langword="null"/> so the Designer <c>Description</c> tag is preserved.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// Gets that Agent service URL endpoint.
    /// </summary>
    [Required]
    public required string ServiceURL { get; init; }

    /// <summary>
    /// Gets that polling interval in seconds (default: 60 seconds).
    /// </summary>
    public int PollingInterval { get; init; } = 60;

    /// <summary>
    /// Gets a value indicating whether authentication is enabled for this Agent.
    /// </summary>
    public bool AuthenticationEnabled { get; init; } = true;

    /// <summary>
    /// Gets the authentication key for this Agent (default: predefined GUID).
    /// </summary>
    public string AuthenticationKey { get; init; } = AgentRegistrationRequestBody.DefaultAuthenticationKey;
}
