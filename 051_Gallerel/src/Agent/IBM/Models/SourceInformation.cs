namespace Gallerel.Agent.IBM.Models;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;

using Microsoft.Extensions.Options;

/// <summary>
/// Implementation unique for Source system.
/// </summary>
public class SourceInformation : ISourceInformation
{
    private readonly IOptionsMonitor<EnvironmentSettingsModel> _environmentOptions;

    /// <summary>
    /// Initializes a new instance of the <see cref="SourceInformation"/> class.
    /// </summary>
    public SourceInformation(IOptionsMonitor<EnvironmentSettingsModel> environmentOptions)
    {
        this._environmentOptions = environmentOptions;
    }

    /// <summary>
    /// Gets unique environment key.
    /// </summary>
    public string Environment
    {
        get
        {
            // CurrentValue is read on each access, so a reloaded environment is picked up without
            // a restart.
            return this._environmentOptions.CurrentValue.Environment;
        }
    }

    /// <summary>
    /// Gets unique AgentType identification.
    /// </summary>
    public string AgentType
    {
        get
        {
            // Fixed identifier for this agent type, independent of configuration.
            return "IBMMQ";
        }
    }

    /// <summary>
    /// Gets the extensions - Is own implementation for each agent.
    /// </summary>
    public SourceDtoExtensions Extensions
    {
        get
        {
            // No agent-specific extensions are supplied.
            return default;
        }
    }
}
