/*
 * A single log record's logger, thread, numeric timestamp, message and priority, keyed by property
 * name.
 */
using System;

namespace Gallerel.Libraries.CloudHub.Model
{
    [Serializable]
    public class Event
    {
        public string? loggerName { get; set; }
        public string? threadName { get; set; }
        public long timestamp { get; set; }
        public string? message { get; set; }
        public string? priority { get; set; }
    }
}
