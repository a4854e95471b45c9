/*
 * Gives each connection group its own SshClient, returned unconnected, so the caller must call
 * ConnectAsync before use and dispose the client afterwards.
 */
using Gallerel.Agent.FileFolder.Abstractions;
using Gallerel.Agent.FileFolder.DataPipelines.Ssh.Models;
using Gallerel.Agent.FileFolder.Settings.Configurations;
using Renci.SshNet;
using Serilog;

namespace Gallerel.Agent.FileFolder.Factories
{
    /// <summary>
    /// Factory for creating real SSH.NET clients. Replace with fake implementation in tests.
    /// </summary>
    public sealed class SshClientFactory : ISshClientFactory
    {
        public ISshClient Create(SshConnectionGroup connectionGroup) =>
            new SshClient(connectionGroup);
    }
}
