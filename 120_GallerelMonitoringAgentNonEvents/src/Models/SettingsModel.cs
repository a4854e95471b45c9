/*
 * Root settings object that lists the non-event and ack/nak views alongside environment, debug and
 * version fields.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;

namespace Gallerel.MonitoringAgent.NonEvents.Models
{
    public class SettingsModel
    {
        public string Environment { get; set; }
        
        public bool Debug { get; set; }

        public string Version { get; set; }
        
        public List<NonEventView> NonEventViews { get; set; }
        
        public List<AckNackView> AckNackViews { get; set; }

        public bool LongRunningQueryWarningEnabled { get; set; } = true; // Default

        /// <summary>
        /// Default in seconds
        /// </summary>
        public int LongRunningQueryDurationWarning { get; set; } = 60; // Default
    }
}
