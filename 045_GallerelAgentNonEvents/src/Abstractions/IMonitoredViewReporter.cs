using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Abstractions;

/// <summary>
/// Reports monitored-view query duration samples for background processing and
/// duration statistics.
/// </summary>
public interface IMonitoredViewReporter
{
    /// <summary>
    /// Enqueue a query-duration sample without awaiting statistics processing.
    /// </summary>
    /// <param name="sample">The query-duration sample to enqueue.</param>
    /// <exception cref="InvalidOperationException">
    /// Thrown when a sample is supplied but the background consumer is not
    /// running.
    /// </exception>
    void ReportDuration(QueryDurationSample sample);
}
