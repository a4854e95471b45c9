/*
 * Models the monthly interval edit form. The outer class holds the page context and the event
 * count. MonthlyIntervalEditSettings holds the day range, thresholds, log texts and clear-date
 * state, along with the period labels around it.
 */
namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class MonthlyIntervalEditViewModel
    {
        public string Description { get; set; } = string.Empty;
        public ActionError Error { get; set; }
        public string AuthenticationMethod { get; set; } = string.Empty;
        public string LogViewIdHref { get; set; } = string.Empty;
        public string LogViewIdHrefQuery { get; set; } = string.Empty;
        public long NumberOfEvents { get; set; }
        /// <summary>
        /// Has no initializer, so this stays null until the caller assigns the settings.
        /// </summary>
        public MonthlyIntervalEditSettings Settings { get; set; }
        public SearchTimeSpanViewModel SearchTimeSpan { get; set; } = new SearchTimeSpanViewModel();
        public string Title { get; set; } = string.Empty;
    }

    public class MonthlyIntervalEditSettings
    {
        /// <summary>
        /// StartDay and EndDay are plain integers; nothing here bounds them to the days of a month.
        /// </summary>
        public int StartDay { get; set; }
        public int EndDay { get; set; }
        public bool OutDatedClearDateTime { get; set; }
        public bool ClearDateTimeIsActive { get; set; }
        public int WarningMin { get; set; }
        public int WarningMax { get; set; }
        public int ErrorMin { get; set; }
        public int ErrorMax { get; set; }
        public string ClearDateTime { get; set; } = string.Empty;
        public string ClearPeriod { get; set; } = string.Empty;
        public string CurrentPeriod { get; set; } = string.Empty;
        public string NextPeriod { get; set; } = string.Empty;
        public string WarningLogText { get; set; } = string.Empty;
        public string ErrorLogText { get; set; } = string.Empty;
    }
}
