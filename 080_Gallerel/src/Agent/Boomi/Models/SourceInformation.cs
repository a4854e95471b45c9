using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.Boomi.Models;

/// <summary>
/// Provides source information for Boomi infrastructure agent.
/// Required for agent registration with Gallerel API.
/// </summary>
public class SourceInformation : ISourceInformation
{
    /// <summary>
    /// Uses a monitor rather than a snapshot. Environment reads CurrentValue on every access, so a
    /// configuration reload changes the reported environment without a restart.
    /// </summary>
    private readonly IOptionsMonitor<EnvironmentSettingsModel> _environmentOptions;

    /// <summary>
    /// Initializes a new instance of the <see cref="SourceInformation"/> class.
    /// </summary>
    /// <param name="environmentOptions">Environment settings for source identification.</param>
    public SourceInformation(
        IOptionsMonitor<EnvironmentSettingsModel> environmentOptions)
    {
        _environmentOptions = environmentOptions;
    }

    /// <summary>
    /// Gets the environment name from configuration.
    /// Used to identify and group infrastructure sources in Gallerel.
    /// </summary>
    public string Environment => _environmentOptions.CurrentValue.Environment;

    /// <summary>
    /// Gets the agent type identifier for Boomi infrastructure monitoring.
    /// Used by Gallerel to identify infrastructure source type.
    /// </summary>
    public string AgentType => "Boomi";

    /// <summary>
    /// Gets extension metadata associated with this infrastructure source.
    /// </summary>
    public SourceDtoExtensions Extensions => default;
}
