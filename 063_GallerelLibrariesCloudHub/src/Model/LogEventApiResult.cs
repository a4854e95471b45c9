/*
 * Log record as the API returns it, turned into a LogEvent by ConvertToLogEvent.
 */
using System;

namespace Gallerel.Libraries.CloudHub.Model
{
    [Serializable]
    public class LogEventApiResult
    {
        public string? recordId { get; set; }
        public string? deploymentId { get; set; }
        public string? instanceId { get; set; }
        public int line { get; set; }
        public Event? @event { get; set; }

        /// <summary>
        /// Copies each field across. The Event object is shared rather than cloned, so changing it
        /// through one instance shows in the other.
        /// </summary>
        internal LogEvent ConvertToLogEvent()
        {
            return new LogEvent
            {
                recordId = this.recordId,
                deploymentId = this.deploymentId,
                instanceId = this.instanceId,
                line = this.line,
                @event = this.@event
            };
        }
    }
}
