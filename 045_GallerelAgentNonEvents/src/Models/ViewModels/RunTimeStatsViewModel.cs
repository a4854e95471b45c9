/*
 * Carries run-time statistics for two lists, non-events and AckNaks, each as duration statistics
 * plus a Mermaid diagram. It also holds the counts, the point the statistics run from, and the
 * warning flags for slow queries.
 */
using Gallerel.Agent.NonEvents.Helpers.Mermaid;

namespace Gallerel.Agent.NonEvents.Models.ViewModels
{
    public class RunTimeStatsViewModel
    {
        public int AckNaksCount { get; set; }
        public int LongRunningQueryDurationWarning { get; set; }
        public bool LongRunningQueryWarning { get; set; }
        public string Name { get; set; } = string.Empty;
        public int NonEventsCount { get; set; }
        public string StatisticsSince { get; set; } = string.Empty;
        public string StatisticsSinceTitle { get; set; } = string.Empty;
        public bool ShowLongRunningQueryWarning { get; set; }
        public bool ShowSlowQueryWarning { get; set; }
        public string Title { get; set; } = string.Empty;

        // Mermaid flowchart of each run-time list, opened underneath the list.
        public MermaidDiagram NonEventsDiagram { get; set; } = MermaidDiagram.None;
        /// <summary>
        /// Starts as MermaidDiagram.None like its sibling, so an empty list still has a non-null
        /// diagram.
        /// </summary>
        public MermaidDiagram AckNaksDiagram { get; set; } = MermaidDiagram.None;
        public List<DurationStatisticViewModel> AckNaks { get; set; } = new List<DurationStatisticViewModel>();
        public List<DurationStatisticViewModel> NonEvents { get; set; } = new List<DurationStatisticViewModel>();
    }
}
