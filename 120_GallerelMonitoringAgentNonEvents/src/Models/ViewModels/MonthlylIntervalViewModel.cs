/*
 * Carries display data for one monthly interval: text, schedule flags, event count, time span
 * labels, log link parts and search range.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.NonEvents.Models.ViewModels
{
    public class MonthlylIntervalViewModel
    {
        public MonthlylIntervalViewModel()
        {
            // Starts empty so callers can add schedules without a null check; HasSchedule and
            // ScheduleCount are set separately and are not kept in step with this list.
            Schedules = new List<ScheduleViewModel>();
        }

        public string Title { get; set; }
        public string Description { get; set; }
        public bool HasSchedule { get; set; }
        public int ScheduleCount { get; set; }
        public long NumberOfEvents { get; set; }
        public string TimeSpan { get; set; }
        public bool UsesImpersonation { get; set; }
        public string LogViewIdHrefQuery { get; set; }
        public string LogViewIdHref { get; set; }
        public string TimeSpanToolTip { get; set; }

        public List<ScheduleViewModel> Schedules { get; set; }

        public SearchTimeSpanViewModel SearchTimeSpan { get; set; }
    }
}
