namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Remembers ACK/NAK groups that were found healthy, keyed by view name and
/// group-by values.
/// </summary>
public interface IAckNakGroupHealthCache
{
    /// <summary>
    /// Determines whether the group is known to be healthy for the given
    /// number of events and last log time.
    /// </summary>
    /// <param name="viewName">The view name.</param>
    /// <param name="groupByValues">The group-by values of the group.</param>
    /// <param name="numberOfEvents">The number of events in the group.</param>
    /// <param name="lastLogDateTime">The last log time of the group.</param>
    /// <returns>True when the group is known to be healthy; otherwise false.</returns>
    bool IsHealthy(string viewName, string groupByValues, long numberOfEvents, DateTimeOffset lastLogDateTime);

    /// <summary>
    /// Marks the group as healthy for the given number of events and last log
    /// time.
    /// </summary>
    /// <param name="viewName">The view name.</param>
    /// <param name="groupByValues">The group-by values of the group.</param>
    /// <param name="numberOfEvents">The number of events in the group.</param>
    /// <param name="lastLogDateTime">The last log time of the group.</param>
    void MarkHealthy(string viewName, string groupByValues, long numberOfEvents, DateTimeOffset lastLogDateTime);

    /// <summary>
    /// Removes the cached state of the group.
    /// </summary>
    /// <param name="viewName">The view name.</param>
    /// <param name="groupByValues">The group-by values of the group.</param>
    void Invalidate(string viewName, string groupByValues);

    /// <summary>
    /// Removes all cached state.
    /// </summary>
    void InvalidateAll();
}
