/*
 * Holds settings for a non-events agent: the environment, a long-running query warning switch and
 * threshold, and lists of ack/nack and non-event views whose matching events default to 15-minute
 * warning and 30-minute error spans.
 */
namespace Gallerel.Agent.NonEvents.Models
{
    public class SettingsModel
    {
        public string Environment { get; set; }
        public bool LongRunningQueryWarningEnabled { get; set; } = true;
        public int LongRunningQueryDurationWarning { get; set; } = 60; /* seconds */
        /// <summary>
        /// Both view lists start empty, not null, so they can be added to or enumerated without a
        /// null check.
        /// </summary>
        public List<Settings.AckNackView> AckNackViews { get; set; } = [];
        public List<Settings.NonEventView> NonEventViews { get; set; } = [];
        public string Version { get; set; }
    }
}

namespace Gallerel.Agent.NonEvents.Models.Settings
{
    public class MatchingEvent
    {
        public MatchingEvent()
        {
            WarningTimeSpan = new TimeSpan(0, 15, 0); /* 15 minutes */
            ErrorTimeSpan = new TimeSpan(0, 30, 0); /* 30 minutes */
        }

        public string EndPointId { get; set; }
        public TimeSpan ErrorTimeSpan { get; set; }
        public string MessageType { get; set; }
        public int Order { get; set; }
        public TimeSpan WarningTimeSpan { get; set; }
    }
}
