/*
 * Pairs a message view id with a status code that may be null.
 */
using System;

namespace Gallerel.Libraries.Model.Config
{
    public class MonitorStatus
    {
        public MonitorStatus() { }
        public Int32 MessageViewId { get; set; }
        public MonitorStatusCode? StatusCode { get; set; }
    }
}
