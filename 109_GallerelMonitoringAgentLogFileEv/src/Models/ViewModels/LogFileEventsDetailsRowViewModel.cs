/*
 * Describes one matched event row for a details view: where its start and end matches were found,
 * its timing, and a status code from which the State label and Icon classes are derived.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.LogFileEvents.Models.ViewModels
{
    public class LogFileEventsDetailsRowViewModel
    {
        public int Index { get; set; }
        public string Value { get; set; }
        public string Time { get; set; }
        public DateTime DateTime { get; set; }
        public string StartMatchLineNumber { get; set; }
        public string StartMatchFilename { get; set; }
        public string StartMatchFullFilePath { get; set; } // Needed when stepping through log files to search for Match
        public string EndMatchLineNumber { get; set; }
        public string EndMatchFilename { get; set; }

        public ResourceStatusCode StatusCode { get; set; }

        /// <example>00:12:38</example>
        public string Overtime { get; set; }
        /// <summary>
        /// Maps Warning, Error and Unavailable to their labels; any other status code gives an
        /// empty string, so no state is shown.
        /// </summary>
        public string State => StatusCode == ResourceStatusCode.Warning ? "Warning" : StatusCode == ResourceStatusCode.Error ? "Error" : StatusCode == ResourceStatusCode.Unavailable ? "Unavailable" : "";
        /// <summary>
        /// Font Awesome classes chosen per status code, with Bootstrap text colours for Warning and
        /// Error; any other code gives no icon.
        /// </summary>
        public string Icon => StatusCode == ResourceStatusCode.Warning ? "fa-exclamation-triangle text-warning" : StatusCode == ResourceStatusCode.Error ? "fa-times-circle text-danger" : StatusCode == ResourceStatusCode.Unavailable ? "fa-times-circle" : string.Empty;

        /// <summary>
        /// Setters are internal, so only code in this assembly can fill in the matched line text.
        /// </summary>
        public string StartMatchLine { get; internal set; }
        public string EndMatchLine { get; internal set; }

        public List<MatchedValue> MatchedValues { get; set; }

        /// <summary>
        /// Log Text
        /// </summary>
        public string LogText { get; set; }
    }

    /// <summary>
    /// One captured regex group; GroupNumber is a string, so it can hold a group name as well as a
    /// number.
    /// </summary>
    public class MatchedValue
    {
        public string GroupNumber { get; set; }
        public string Value { get; set; }
    }
}
