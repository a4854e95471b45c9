/*
 * A log line tied to its deployment and instance, with the record id and the nested event.
 */
using System;

namespace Gallerel.Libraries.CloudHub.Model
{
    [Serializable]
    public class LogEvent
    {
        public string? recordId { get; set; }
        public string? deploymentId { get; set; }
        public string? instanceId { get; set; }
        public int line { get; set; }
        public Event? @event { get; set; }
    }
}
