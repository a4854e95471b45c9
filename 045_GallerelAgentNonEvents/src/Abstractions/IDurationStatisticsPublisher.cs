/*
 * Receives duration snapshots; AgentRunTimeStatistics keeps only the latest and rejects null.
 */
using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Abstractions;

public interface IDurationStatisticsPublisher
{
    void PublishStatistics(DurationStatistics statistics);
}
