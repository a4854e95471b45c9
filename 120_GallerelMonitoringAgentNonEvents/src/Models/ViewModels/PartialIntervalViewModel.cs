/*
 * Partial-interval view model that adds window text, a sliding-window flag, an interval type and
 * the selected weekdays, all settable only within this assembly.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.NonEvents.Models.ViewModels
{
    public class PartialIntervalViewModel : FullIntervalViewModel
    {

        public PartialIntervalViewModel()
        {
            Schedules = new List<ScheduleViewModel>();
        }

        public string FloatingTimeSpan { get; internal set; }

        public bool IsSlidingWindow { get; internal set; }

        public string PartialIntervalType { get; internal set; }

        public string SelectedWeekdays { get; internal set; }
    }
}
