/*
 * Turns each agent statistics message into the status of one agent summary resource. The
 * constructor builds that resource once, resolves its category name and puts it in Resources as
 * the only entry. ProcessAsync then changes the same resource in place on each message, setting
 * its status code and log text. Warning is set only when the payload says the warning is enabled
 * and at least one non-event or ack/nak entry is slower than the payload's threshold.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Agent.NonEvents.DataPipelines.Agent.Models;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.DataPipelines.Agent;

/// <summary>
/// Evaluates agent monitoring output and publishes a single bridge resource with aggregate statistics.
/// The resource turns to Warning when the warning is enabled and any configured view exceeds the configured threshold.
/// </summary>
public sealed class AgentMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Log text set while the resource is in Warning; the OK state clears it to an empty string.
    /// </summary>
    private const string SlowQueryLogText = "One or more queries took a long time to complete. This may indicate poor performance or high load. Reset the statistics to clear this warning.";
    private readonly ILogger<AgentMonitorDataProcessor> _logger;

    /// <summary>
    /// The one resource object this processor owns; Evaluate changes its status and text in place
    /// rather than replacing it.
    /// </summary>
    private readonly Resource _agentResource;

    private readonly string _categoryName;

    /// <summary>
    /// Gets the predefined resource that represents the agent configuration.
    /// </summary>
    public List<Resource> Resources { get; }

    /// <inheritdoc />
    public SourceType HandledType => SourceType.Agent;

    /// <inheritdoc />
    public bool InitialProsessingComplete => true;

    /// <summary>
    /// Initializes the configured agent summary resource.
    /// </summary>
    public AgentMonitorDataProcessor(
        ILogger<AgentMonitorDataProcessor> logger,
        CategoryTypeService categoryTypes)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        ArgumentNullException.ThrowIfNull(categoryTypes);

        // Starts in OK with empty log text, so the resource reads as healthy until the first agent
        // message arrives.
        _agentResource = new()
        {
            Name = $"Non-Events Monitoring Agent [{Environment.MachineName}]",
            Description = "Overview of agent and configuration.",
            Application = string.Empty,
            ApplicationDescription = string.Empty,
            CategoryId = categoryTypes.Agent.CategoryId,
            StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK,
            LogText = string.Empty
        };

        // Resolved once here because the category id never changes after construction; it is only
        // used in the debug log.
        _categoryName = categoryTypes.GetCategoryName(_agentResource.CategoryId);

        // The list holds the same instance as _agentResource, so changes made in Evaluate show
        // through Resources without rebuilding the list.
        Resources = [_agentResource];
    }

    /// <inheritdoc />
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Messages with no agent payload are skipped, and the resource keeps its last status.
        if (message.AgentType is { } payload)
        {
            Evaluate(payload);
        }

        return Task.CompletedTask;
    }

    private void Evaluate(AgentMonitoringUnionType payload)
    {
        // Both collections use the same threshold from the payload, and either one alone can
        // trigger the warning.
        var anySlowEntry = payload.Statistics.NonEvents.AnySlowerThan(payload.ThresholdSeconds)
                           || payload.Statistics.AckNaks.AnySlowerThan(payload.ThresholdSeconds);

        // A disabled warning forces OK even when slow entries exist, for example Enabled false
        // with a 90s entry over a 60s threshold.
        var isWarning = payload.Enabled && anySlowEntry;
        var status = isWarning ? Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning : Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK;
        var logText = isWarning ? SlowQueryLogText : string.Empty;

        _logger.LogDebug("Updating agent resource '{ResourceName}' ({Category}) => {StatusCode}: {LogText}", _agentResource.Name, _categoryName, status, logText);

        _agentResource.StatusCode = status;
        _agentResource.LogText = logText;
    }
}
