/*
 * Models the edit form for a full-interval view. The wrapper holds the error, event count, title
 * and ignore dates, while FullIntervalEditSettings carries the editable fields. Thresholds are
 * plain integers and the remaining fields are strings, so any parsing or range check happens
 * wherever the form is read back.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class FullIntervalEditViewModel
    {
        public ActionError Error { get; set; }
        public long NumberOfEvents { get; set; }
        /// <summary>
        /// Has no initializer, so Settings is null until the caller assigns it.
        /// </summary>
        public FullIntervalEditSettings Settings { get; set; }
        public string Title { get; set; } = string.Empty;
        public List<EventGroupListResult.IgnoreDate> IgnoreDates { get; set; } = new List<EventGroupListResult.IgnoreDate>();
    }

    public class FullIntervalEditSettings
    {
        public int WarningMin { get; set; }
        public int WarningMax { get; set; }
        public int ErrorMin { get; set; }
        public int ErrorMax { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string AuthenticationMethod { get; set; } = string.Empty;
        public string TimeSpan { get; set; } = string.Empty;
        public string EvaluationEnabled { get; set; } = string.Empty;
        public string ClearDateTimeUTC { get; set; } = string.Empty;
        public string WarningLogText { get; set; } = string.Empty;
        public string ErrorLogText { get; set; } = string.Empty;
        public SearchTimeSpanViewModel SearchTimeSpan { get; set; } = new SearchTimeSpanViewModel();
    }
}
