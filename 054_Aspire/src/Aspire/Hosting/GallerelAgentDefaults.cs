namespace Aspire.Hosting;

/// <summary>
/// Shared Gallerel agent bootstrap defaults.
/// </summary>
internal static class GallerelAgentDefaults
{
    /// <summary>
    /// The authentication key used when provisioning agents.
    /// </summary>
    public const string AuthenticationKey = "00000000-0000-0000-0000-000000000000";
}
