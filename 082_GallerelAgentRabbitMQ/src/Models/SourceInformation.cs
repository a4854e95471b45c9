/*
 * Reports the agent's identity: a fixed agent type of "RabbitMQ", the environment read live from
 * the options monitor so a changed setting shows on the next read, and the default value for
 * Extensions.
 */
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.RabbitMQ.Models;

public class SourceInformation(IOptionsMonitor<EnvironmentSettingsModel> environmentOptions) : ISourceInformation
{
    // Readonly
    private readonly IOptionsMonitor<EnvironmentSettingsModel> _environmentOptions = environmentOptions;

    // Properties
    public string Environment => _environmentOptions.CurrentValue.Environment;

    public string AgentType => "RabbitMQ";

    public SourceDtoExtensions Extensions => default;
}
