using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.LogFileParser.Models.ViewModels.LogFileParser
{
    /// <summary>
    /// Page model for the matched events of one rule, with paging and sort; ClearModel adds the
    /// clear time shown above the list.
    /// </summary>
    public class LogFileEventsDetailsViewModel : ClearModel
    {
        /// <summary>
        /// Name of the Item.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Log File Events in the log file.
        /// </summary>
        public List<LogFileEventsDetailsRowViewModel> Events { get; set; } = [];

        /// <summary>
        /// Data for the pagination.
        /// </summary>
        public PaginationViewModel Pagination { get; set; } = new();

        /// <summary>
        /// Sort direction for the folders.
        /// </summary>
        public Order Sort { get; set; }

        /// <summary>
        /// Added to meet the Templating engine.
        /// </summary>
        public string WarningTimeSpan { get; set; }

        /// <summary>
        /// Added to meet the Templating engine.
        /// </summary>
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// The start and end flags are kept apart because each RegexMatch carries its own
        /// UseAgentTimeZone setting.
        /// </summary>
        public bool IsDateTimeRegexMatches { get; set; }
        public string Description { get; set; }
        public bool UseAgentTimeZoneStart { get; set; }
        public bool UseAgentTimeZoneEnd { get; set; }
        public bool UseAgentTimeZone { get; set; }
    }
}
