using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Dynamic Log View trace payload returned by the REST API.
    /// </summary>
    [Serializable]
    public class DynamicLogViewTraceResult
    {
        /// <summary>
        /// Gets or sets ordered trace step rows.
        /// </summary>
        public List<DynamicLogViewTraceRow> TraceRows { get; set; } = new List<DynamicLogViewTraceRow>();

        /// <summary>
        /// Gets or sets aggregate summary counts.
        /// </summary>
        public DynamicLogViewTraceSummary Summary { get; set; } = new DynamicLogViewTraceSummary();

        /// <summary>
        /// Gets or sets resolution issues surfaced to operators.
        /// </summary>
        public List<DynamicLogViewParticipantIssue> Issues { get; set; } = new List<DynamicLogViewParticipantIssue>();
    }
}
