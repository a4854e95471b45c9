using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.PickupService.Models;

/// <summary>
/// Source Information for PickupService
/// Provides with properties describing the pickup service, eg. environment.
/// Read from runtime settings configured EnvironmentSettings
/// </summary>
public class SourceInformation : ISourceInformation
{
    private readonly IOptionsMonitor<EnvironmentSettingsModel> _environmentOptions;

    public SourceInformation(IOptionsMonitor<EnvironmentSettingsModel> environmentOptions)
    {
        _environmentOptions = environmentOptions;
    }

    /// <summary>
    /// This reads CurrentValue on every access, so a reloaded environment setting is picked up
    /// without building a new instance.
    /// </summary>
    public string Environment => _environmentOptions.CurrentValue.Environment;
    public string AgentType => "Pickup Service";
    /// <summary>
    /// This always returns the default value of its type.
    /// </summary>
    public SourceDtoExtensions Extensions => default;
}
