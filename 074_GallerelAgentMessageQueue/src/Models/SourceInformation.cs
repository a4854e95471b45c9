using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.MessageQueue.Models;

/// <summary>
/// Describes this agent to the monitoring side; the environment is read live from options.
/// </summary>
public class SourceInformation(IOptionsMonitor<EnvironmentSettingsModel> environmentOptions) : ISourceInformation
{
    public string Environment => environmentOptions.CurrentValue.Environment;

    public string AgentType => "MessageQueue";

    public SourceDtoExtensions Extensions => default;
}
