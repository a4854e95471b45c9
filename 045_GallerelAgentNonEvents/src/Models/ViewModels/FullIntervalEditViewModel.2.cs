/*
 * Model for editing a full-interval setting: an optional error, ignore dates, an event count, a
 * title and nullable settings that hold the texts, search span, clear time and threshold bounds.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.NonEvents.Models.ViewModels;

public class FullIntervalEditViewModel
{
    /// <summary>
    /// Error and Settings start null, unlike the list and strings, which start empty.
    /// </summary>
    public ActionError? Error { get; set; }
    public List<EventGroupListResult.IgnoreDate> IgnoreDates { get; set; } = new();
    public long NumberOfEvents { get; set; }
    public FullIntervalEditSettings? Settings { get; set; }
    public string Title { get; set; } = string.Empty;
}

public class FullIntervalEditSettings
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string AuthenticationMethod { get; set; } = string.Empty;
    /// <summary>
    /// TimeSpan is a plain string held alongside the structured SearchTimeSpan; nothing here keeps
    /// them in step.
    /// </summary>
    public string TimeSpan { get; set; } = string.Empty;
    public SearchTimeSpanViewModel SearchTimeSpan { get; set; } = new();
    /// <summary>
    /// Held as a string, not a bool.
    /// </summary>
    public string EvaluationEnabled { get; set; } = string.Empty;
    public string ClearDateTimeUTC { get; set; } = string.Empty;
    /// <summary>
    /// Warning and error each have an int min and max; this type does not check that min is at most
    /// max.
    /// </summary>
    public int WarningMin { get; set; }
    public int WarningMax { get; set; }
    public int ErrorMin { get; set; }
    public int ErrorMax { get; set; }
    public string WarningLogText { get; set; } = string.Empty;
    public string ErrorLogText { get; set; } = string.Empty;
}
