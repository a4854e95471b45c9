/*
 * Page model for a list of log events. It adds a name, event rows, pagination, sort order, the
 * warning and error time spans, a description and time zone flags to the clear time from its base.
 * The constructor creates an empty event list and a pagination object, so callers can add rows and
 * set paging without null checks. OrderIcon shows an up caret only for ascending sort and a down
 * caret otherwise.
 */
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.LogFileParser.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileParser.Models.ViewModels
{
    public class LogFileEventsDetailsViewModel : ClearModel
    {
        public LogFileEventsDetailsViewModel()
        {
            this.Pagination = new PaginationViewModel();
            this.Events = new List<LogFileEventsDetailsRowViewModel>();
        }
        public string Name { get; set; }
        public List<LogFileEventsDetailsRowViewModel> Events { get; set; }
        public PaginationViewModel Pagination { get; set; }
        public Order Sort { get; set; }
        public string OrderIcon { get { return (this.Sort == Order.ASC) ? "fa-caret-up" : "fa-caret-down"; } }
        public string WarningTimeSpan { get; set; }
        public string ErrorTimeSpan { get; set; }
        public bool IsDateTimeRegexMatches { get; set; }
        public string Description { get; set; }
        public bool UseAgentTimeZoneStart { get; set; }
        public bool UseAgentTimeZoneEnd { get; set; }
        public bool UseAgentTimeZone { get; set; }
    }
}
