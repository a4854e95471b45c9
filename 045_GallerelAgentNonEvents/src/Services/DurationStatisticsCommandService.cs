using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Production implementation of <see cref="IDurationStatisticsCommands"/>. Enqueues the
/// reset command onto the inbox and immediately publishes an empty snapshot so readers
/// don't observe a stale number before the reset has been applied.
/// </summary>
public sealed class DurationStatisticsCommandService : IDurationStatisticsCommands
{
    private readonly DurationStatisticsService _inbox;
    private readonly IDurationStatisticsPublisher _publishedStatistics;

    public DurationStatisticsCommandService(
        DurationStatisticsService inbox,
        IDurationStatisticsPublisher publishedStatistics)
    {
        // Both dependencies are required; null fails at construction rather than on first clear.
        _inbox = inbox ?? throw new ArgumentNullException(nameof(inbox));
        _publishedStatistics = publishedStatistics ?? throw new ArgumentNullException(nameof(publishedStatistics));
    }

    /// <inheritdoc />
    public void RequestClear()
    {
        // Enqueue before publishing the empty snapshot so the inbox already holds the clear when
        // readers see zero.
        _inbox.RequestClear();
        // A fresh empty snapshot is shown at once, before the queued clear has been applied.
        _publishedStatistics.PublishStatistics(new DurationStatistics());
    }
}
