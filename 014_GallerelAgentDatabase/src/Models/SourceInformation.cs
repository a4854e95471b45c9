/*
 * Supplies this agent's identity to the shared agent library: the environment name, read fresh
 * from options on each access; the fixed "Database" agent type; and the default value for
 * extensions.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.Database.Models;

public class SourceInformation : ISourceInformation
{
    private readonly IOptionsMonitor<EnvironmentSettingsModel> _environmentOptions;

    public SourceInformation(IOptionsMonitor<EnvironmentSettingsModel> environmentOptions)
    {
        this._environmentOptions = environmentOptions;
    }

    public string Environment => this._environmentOptions.CurrentValue.Environment;

    public string AgentType => Constants.AgentType;

    public SourceDtoExtensions Extensions => default;
}
