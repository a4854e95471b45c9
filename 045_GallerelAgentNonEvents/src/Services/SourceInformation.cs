/*
 * Provides source details through ISourceInformation. The agent type is the constant "Non-Events",
 * and the environment name is read from the options monitor on each access.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.NonEvents.Services;

public class SourceInformation : ISourceInformation
{
    /// <summary>
    /// Reading CurrentValue each time means a reloaded setting shows up without rebuilding this
    /// service.
    /// </summary>
    private readonly IOptionsMonitor<EnvironmentSettingsModel> _environmentOptions;

    public SourceInformation(IOptionsMonitor<EnvironmentSettingsModel> environmentOptions)
    {
        _environmentOptions = environmentOptions;
    }

    /// <inheritdoc />
    public string Environment => _environmentOptions.CurrentValue.Environment;

    /// <inheritdoc />
    public string AgentType => "Non-Events";

    /// <inheritdoc />
    public SourceDtoExtensions Extensions { get; }
}
