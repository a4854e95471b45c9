/*
 * Identifies this agent to the rest of the system: the environment name comes from bound settings,
 * and the agent type is the fixed text "Azure".
 */
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.Azure.Models;

/// <summary>
/// Provides information about the Gallerel Azure agent source, including environment and agent type details.
/// </summary>
public class SourceInformation : ISourceInformation
{
    private readonly IOptions<EnvironmentSettingsModel> _environmentOptions;


    public SourceInformation(IOptions<EnvironmentSettingsModel> environmentOptions)
    {
        _environmentOptions = environmentOptions;
    }

    /// <summary>
    /// Reads the options Value on every access rather than caching it in the constructor.
    /// </summary>
    public string Environment => _environmentOptions.Value.Environment;

    public string AgentType => "Azure";

    public SourceDtoExtensions Extensions => default;
}
