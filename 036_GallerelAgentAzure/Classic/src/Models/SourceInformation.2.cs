/*
 * Describes the source of monitoring data: the environment name comes from injected environment
 * settings, the agent type is fixed as "Azure", and no extensions are supplied.
 */
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.Azure.Models;

public class SourceInformation : ISourceInformation
{
    private readonly IOptions<EnvironmentSettingsModel> _environmentOptions;

    public SourceInformation(IOptions<EnvironmentSettingsModel> environmentOptions)
    {
        _environmentOptions = environmentOptions;
    }

    /// <summary>
    /// Reads the options value on every access instead of caching it in the constructor.
    /// </summary>
    public string Environment => _environmentOptions.Value.Environment;

    public string AgentType => "Azure";
    
    /// <summary>
    /// Always returns the type's default value.
    /// </summary>
    public SourceDtoExtensions Extensions => default;
}
