/*
 * Read-only page model for a monthly interval view. It is also the base of the full and partial
 * view models, so every property here reaches those pages too. Thresholds arrive as display
 * strings; only the clear time is held as a DateTime and formatted when read.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class MonthlyIntervalViewModel
    {
        public string Description { get; set; } = string.Empty;
        public string ErrorLogText { get; set; } = string.Empty;
        public string ErrorThresholdMax { get; set; } = string.Empty;
        public string ErrorThresholdMin { get; set; } = string.Empty;
        public string LogViewIdHref { get; set; } = string.Empty;
        public string LogViewIdHrefQuery { get; set; } = string.Empty;
        public string ResourceName { get; internal set; } = string.Empty;
        public List<ScheduleViewModel> Schedules { get; set; } = new List<ScheduleViewModel>();
        public SearchTimeSpanViewModel SearchTimeSpan { get; set; } = new SearchTimeSpanViewModel();
        public string TimeSpan { get; set; } = string.Empty;
        public string TimeSpanToolTip { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string AuthenticationMethod { get; set; } = string.Empty;
        public string WarningLogText { get; set; } = string.Empty;
        public string WarningThresholdMax { get; set; } = string.Empty;
        public string WarningThresholdMin { get; set; } = string.Empty;
        /// <summary>
        /// Has no initializer, so Error stays null unless the caller sets it.
        /// </summary>
        public ActionError Error { get; set; }
        public DateTime ClearDateTime { get; set; }
        /// <summary>
        /// DateTime.MinValue marks "no clear time" and yields empty text. Any other value is
        /// formatted with the round-trip "o" format and no explicit culture, unlike
        /// SearchTimeSpanViewModel.
        /// </summary>
        public string ClearTime => ClearDateTime == DateTime.MinValue ? string.Empty : ClearDateTime.ToString("o");
        /// <summary>
        /// Adds the label even when ClearTime is empty, which gives just "UTC: ".
        /// </summary>
        public string ClearTimeUTC => "UTC: " + ClearTime;
        public bool HasSchedule { get; set; }
        // Set when the view's search window has not yet ended - the data is still being gathered, so any evaluation
        // over it is provisional and the page makes that explicit.
        public bool InsideInterval { get; set; }
        public LogApiSearchViewModel LogApiSearch { get; set; } = null!;
        public long NumberOfEvents { get; set; }
        public int ScheduleCount { get; set; }
        public bool SuppressAlertsInPeriod { get; set; }
    }
}
