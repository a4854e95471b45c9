/*
 * Full-interval view model that extends the monthly one with a clear date as text, indexed ignore
 * dates and a NonEventView string.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.NonEvents.Models.ViewModels
{
    public class FullIntervalViewModel : MonthlyIntervalViewModel
	{
		public FullIntervalViewModel()
		{
            // Re-creates the schedule list that the base constructor already made.
            Schedules = new List<ScheduleViewModel>();
        }

        /// <summary>
        /// yyyymmdd
        /// </summary>
        public string ClearDate { get; set; }
		
		
		public List<EventGroupListResult.IgnoreDate> IgnoreDates { get; set; }

        public string NonEventView { get; set; }
    }
}
