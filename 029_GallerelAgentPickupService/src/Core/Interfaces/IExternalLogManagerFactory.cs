namespace Gallerel.Agent.PickupService.Core.Interfaces;

using Gallerel.Libraries.Core;

/// <summary>
/// Factory providing an <see cref="ExternalLogManager"/> instance for a connection string.
/// </summary>
public interface IExternalLogManagerFactory
{
    /// <summary>
    /// Returns a manager for this connection string; domainUser may be null.
    /// </summary>
    ExternalLogManager Get(string connectionString, string? domainUser);
}
