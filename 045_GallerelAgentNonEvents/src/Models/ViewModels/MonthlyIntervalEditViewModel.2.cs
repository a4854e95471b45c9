/*
 * Model for editing a monthly interval setting. The page part carries title, description,
 * authentication method, log view links, search span, event count and an optional error. The
 * nullable settings part carries the clear, current and next period texts, a start and end day,
 * flags for the clear date/time, and the warning and error bounds with their log texts.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels;

public class MonthlyIntervalEditViewModel
{
    /// <summary>
    /// Error and Settings start null; every string here starts empty.
    /// </summary>
    public ActionError? Error { get; set; }
    public long NumberOfEvents { get; set; }
    public MonthlyIntervalEditSettings? Settings { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string AuthenticationMethod { get; set; } = string.Empty;
    public string LogViewIdHref { get; set; } = string.Empty;
    public string LogViewIdHrefQuery { get; set; } = string.Empty;
    public SearchTimeSpanViewModel SearchTimeSpan { get; set; } = new();
}

public class MonthlyIntervalEditSettings
{
    public string ClearDateTime { get; set; } = string.Empty;
    public string ClearPeriod { get; set; } = string.Empty;
    public string CurrentPeriod { get; set; } = string.Empty;
    public string NextPeriod { get; set; } = string.Empty;
    /// <summary>
    /// StartDay and EndDay are plain ints, with no range or ordering check in this type.
    /// </summary>
    public int StartDay { get; set; }
    public int EndDay { get; set; }
    /// <summary>
    /// Two separate flags about the clear date/time; nothing in this type keeps them consistent
    /// with ClearDateTime.
    /// </summary>
    public bool OutDatedClearDateTime { get; set; }
    public bool ClearDateTimeIsActive { get; set; }
    public int WarningMin { get; set; }
    public int WarningMax { get; set; }
    public int ErrorMin { get; set; }
    public int ErrorMax { get; set; }
    public string WarningLogText { get; set; } = string.Empty;
    public string ErrorLogText { get; set; } = string.Empty;
}
