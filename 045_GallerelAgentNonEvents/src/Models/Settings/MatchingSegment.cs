namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// A configured window within a monitored log view - the events to watch for
/// and the window within which they must appear, optionally with error
/// timespans and instance count thresholds applying to the window overall.
/// </summary>
public class MatchingSegment
{
    /// <summary>Display name of the window, e.g. "jms-to-http-round-trip".</summary>
    public string Name { get; set; }

    /// <summary>
    /// Evaluation position within the view's configured windows, 0-based.
    /// </summary>
    public int Order
    {
        // 0-based, so a view with three windows uses 0, 1 and 2.
        get; set;
    }

    /// <summary>
    /// Window warning duration. Null means no window-level warning duration.
    /// </summary>
    public TimeSpan? SegmentWarningTimeSpan
    {
        get; set;
    }

    /// <summary>
    /// Window error duration. Null means no window-level error duration.
    /// </summary>
    public TimeSpan? SegmentErrorTimeSpan
    {
        // Only a non-null value sets a window-level error duration, so the warning and error
        // durations are configured independently.
        get; set;
    }

    /// <summary>
    /// Minimum side of the warning instance count range over the whole window.
    /// Null means there is no min side of the warning instance count range.
    /// </summary>
    public int? InstancesWarningMin
    {
        // Each side of a range is optional on its own, so a range may be open-ended: warning min 2
        // with no max covers counts of 2 and above.
        get; set;
    }

    /// <summary>
    /// Maximum side of the warning instance count range over the whole window.
    /// Null means there is no max side of the warning instance count range.
    /// </summary>
    public int? InstancesWarningMax
    {
        get; set;
    }

    /// <summary>
    /// Minimum side of the error instance count range over the whole window.
    /// Null means there is no min side of the error instance count range.
    /// </summary>
    public int? InstancesErrorMin
    {
        // The error range is separate from the warning range, and any side of it may also be left
        // null.
        get; set;
    }

    /// <summary>
    /// Maximum side of the error instance count range over the whole window.
    /// Null means there is no max side of the error instance count range.
    /// </summary>
    public int? InstancesErrorMax
    {
        get; set;
    }

    /// <summary>
    /// The events to watch for inside this window, in order.
    /// </summary>
    public List<ExpectedEvent> Events { get; set; } = [];
}
