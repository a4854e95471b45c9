using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
/// Represents a poll result produced by the background service and processed by <see cref="AckNakMonitorDataProcessor"/>.
/// </summary>
public class AckNakMonitoringUnionType : MonitoringResultBase
{
    /// <summary>
    /// Gets or sets the configured view the correlation groups below were evaluated against, or null when the poll failed before any evaluation.
    /// </summary>
    public AckNackView? View { get; set; }

    /// <summary>
    /// Gets or sets the projected correlation groups, or null when the poll failed before any evaluation.
    /// </summary>
    public IReadOnlyList<AckNakCorrelationGroup>? Groups { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the Log View configuration could not be queried because the required 'Group by' column is missing.
    /// </summary>
    public bool GroupByConfigError { get; set; }

    /// <summary>
    /// Gets or sets the exception raised while searching the Log View, or null when the search succeeded.
    /// </summary>
    public Exception? FlowSearchException { get; set; }

    /// <summary>
    /// Gets or sets the UTC timestamp until which monitoring is paused, or null when monitoring is active.
    /// </summary>
    public DateTimeOffset? PausedUntilUtc { get; set; }

    /// <summary>
    /// Gets or sets the problems with 'Endpoint ID' values that could not be mapped to an endpoint id, or null / empty when every correlation column mapped.
    /// </summary>
    public IReadOnlyList<EndpointNameProblem>? EndpointNameProblems { get; set; }
}
