/*
 * Gathers both statistics lists, their counts and the long-running query warning settings for a
 * run-time statistics page.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.NonEvents.Models.ViewModels
{
    /// <summary>
    /// Represents the ViewModel for the statistics regarding the Non Event / Ack-Nak Views.
    /// </summary>
    public class RunTimeStatsViewModel
    {
        public List<DurationStatistic> AckNaks { get; set; }

        /// <summary>
        /// The counts are stored separately and not derived from the lists, so they must be kept in
        /// step with them.
        /// </summary>
        public int AckNaksCount { get; set; }

        public int LongRunningQueryDurationWarning { get; set; }

        public bool LongRunningQueryWarning { get; set; }

        public string Name { get; set; }

        public List<DurationStatistic> NonEvents { get; set; }

        public int NonEventsCount { get; set; }

        public bool ShowLongRunningQueryWarning { get; set; }

        public bool ShowSlowQueryWarning { get; set; }

        public string Title { get; set; }

    }
}
