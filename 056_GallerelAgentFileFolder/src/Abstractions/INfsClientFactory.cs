namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Interface for NFS client factory
/// </summary>
public interface INfsClientFactory
{
    /// <summary>
    /// Each call returns a new client, which the caller connects, uses and disconnects itself.
    /// </summary>
    INfsClient Create();
}
