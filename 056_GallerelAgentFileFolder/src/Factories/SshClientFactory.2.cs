using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;

namespace Gallerel.Agent.FileFolder.Factories;

/// <summary>Builds <see cref="ISshClient"/> instances.</summary>
public sealed class SshClientFactory : ISshClientFactory
{
    /// <inheritdoc />
    public ISshClient Create(SshConnectionGroup connectionGroup) => new SshClient(connectionGroup);
}
