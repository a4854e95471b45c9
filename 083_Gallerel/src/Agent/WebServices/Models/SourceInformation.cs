using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.WebServices.Models;

/// <summary>
/// What the agent tells about itself in /source. The environment is read on every access, so a
/// reloaded setting shows at once.
/// </summary>
public class SourceInformation(IOptionsMonitor<EnvironmentSettingsModel> environmentOptions) : ISourceInformation
{
    public string Environment => environmentOptions.CurrentValue.Environment;

    public string AgentType => "Web Services";

    /// <summary>
    /// Response times are kept as metrics (/metrics, /Graph).
    /// </summary>
    public SourceDtoExtensions Extensions => SourceDtoExtensions.Metrics;
}
