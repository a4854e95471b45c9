using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Options for the monitor timeline chart partial.
    /// </summary>
    public class MonitorTimelineChartPart : BasePart
    {
        /// <summary>
        /// Names of the timeline controllers to show, as a single string.
        /// </summary>
        public string ListOfTimelineControllers { get; set; } = "";

        /// <summary>
        /// Element id of the chart; defaults to an empty string.
        /// </summary>
        public string Id { get; set; } = "";

        /// <summary>Show an 'Arrange' button that links to MonitorView Monitoring Summary so users can customize timeline charts without leaving the page.</summary>
        public bool ShowCustomizeButton { get; set; } = false;

        /// <summary>Pass true to start with the filter panel collapsed rather than expanded.</summary>
        public bool StartCollapsed { get; set; } = false;
    }
}
