/*
 * Holds an id together with current and new integer tracking values.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Actions
{
    public class TrackingSettings
    {
        public Guid Id { get; set; }
        public int NewTracking { get; set; }
        public int CurrentTracking { get; set; }
    }
}
