using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;

namespace Gallerel.Agent.FileFolder.Abstractions;

/// <summary>
/// Factory for SFTP clients, one per connection group.
/// </summary>
public interface ISshClientFactory
{
    /// <summary>
    /// Creates an SSH client for the specified connection group.
    /// </summary>
    /// <param name="connectionGroup">Connection group containing connection parameters.</param>
    /// <returns>SSH client for the specified connection group.</returns>
    ISshClient Create(SshConnectionGroup connectionGroup);
}
