namespace Gallerel.Agent.NonEvents.Abstractions;

/// <summary>
/// Commands that mutate the duration-statistics pipeline. Counterpart to
/// <see cref="IDurationStatisticsPublisher"/> (writer side) and
/// <see cref="IDurationStatisticsReader"/> (reader side): this interface resets.
/// </summary>
public interface IDurationStatisticsCommands
{
    /// <summary>
    /// Enqueue a clear command so the rolling totals are reset and subsequent reads
    /// observe zero counts.
    /// </summary>
    void RequestClear();
}
