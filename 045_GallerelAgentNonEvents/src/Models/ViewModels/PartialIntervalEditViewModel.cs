/*
 * Models the partial interval edit form. The wrapper carries the error, event count, title, log
 * link and ignore dates, while PartialIntervalEditSettings holds the fields. The settings keep
 * weekdays as strings in DaysOfWeekChecked and the start and end days as lists of select options,
 * so the form can render them directly. Unlike the other edit models, Error and Settings are
 * declared non-null with null!, so they must be assigned before use.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class PartialIntervalEditViewModel
    {
        public Gallerel.Agent.NonEvents.Models.ViewModels.ActionError Error { get; set; } = null!;
        public long NumberOfEvents { get; set; }
        public PartialIntervalEditSettings Settings { get; set; } = null!;
        public string Title { get; set; } = String.Empty;
        public string LogViewIdHref { get; set; } = String.Empty;
        public string LogViewIdHrefQuery { get; set; } = String.Empty;
        public List<Gallerel.Agent.NonEvents.Models.ViewModels.EventGroupListResult.IgnoreDate> IgnoreDates { get; set; } = new List<EventGroupListResult.IgnoreDate>();
    }

    public class PartialIntervalEditSettings
    {
        /// <summary>
        /// A numeric type alongside the Type text; the caller sets both.
        /// </summary>
        public int TypeId { get; set; }
        /// <summary>
        /// Set independently of TypeId and Type, so the caller must keep these flags consistent
        /// with the chosen type.
        /// </summary>
        public bool ShowSlidingIntervalTimeSpan { get; set; }
        public bool ShowDays { get; set; }
        public int WarningMin { get; set; }
        public int WarningMax { get; set; }
        public int ErrorMin { get; set; }
        public int ErrorMax { get; set; }
        public string NonEventName { get; set; } = String.Empty;
        public string DisplayName { get; set; } = String.Empty;
        public string TimeSpan { get; set; } = String.Empty;
        public string ClearDate { get; set; } = String.Empty;
        public string AuthenticationMethod { get; set; } = String.Empty;
        public string Type { get; set; } = String.Empty;
        public string FloatingTimeSpan { get; set; } = String.Empty;
        public DaysOfWeekChecked DaysOfWeek { get; set; } = new DaysOfWeekChecked();
        public List<FormSelectValue> StartDay { get; set; } = [];
        public string StartTime { get; set; } = String.Empty;
        public List<FormSelectValue> EndDay { get; set; } = [];
        public string EndTime { get; set; } = String.Empty;
        public string WarningLogText { get; set; } = String.Empty;
        public string ErrorLogText { get; set; } = String.Empty;
    }

    /// <summary>
    /// Holds a string per weekday, unlike the bool flags of Settings.DaysOfWeek. Each starts empty.
    /// </summary>
    public class DaysOfWeekChecked
    {
        public String Monday { get; set; } = String.Empty;
        public String Tuesday { get; set; } = String.Empty;
        public String Wednesday { get; set; } = String.Empty;
        public String Thursday { get; set; } = String.Empty;
        public String Friday { get; set; } = String.Empty;
        public String Saturday { get; set; } = String.Empty;
        public String Sunday { get; set; } = String.Empty;
    }
}
