/*
 * Groups a job's name, schedules, steps and general details for one view.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    public class SqlJobViewModel
    {
        /// <summary>
        /// Schedules and Steps start empty, but General stays null until assigned; Steps and
        /// General have internal setters, so only this assembly can replace them.
        /// </summary>
        public SqlJobViewModel()
        {
            Schedules = new List<ScheduleInJob>();
            Steps = new List<StepsInJob>();
        }

        public string JobName { get; set; }

        public List<ScheduleInJob> Schedules { get; set; }

        public SqlJobGeneralViewModel General { get; internal set; }

        public List<StepsInJob> Steps { get; internal set; }
    }
}
