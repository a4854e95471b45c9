/*
 * Describes one event to match by endpoint id, message type and order, each with its own warning
 * and error spans.
 */
using System;
namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
{
    public class MatchingEvent
    {
        #region Constructors

        public MatchingEvent()
        {
            // A new instance starts with a 15-minute warning span and a 30-minute error span, so
            // warning comes first unless changed.
            this.WarningTimeSpan = new TimeSpan(0, 15, 0);
            this.ErrorTimeSpan = new TimeSpan(0, 30, 0);
        }

        #endregion

        #region Properties

        public string EndPointId { get; set; }

        public TimeSpan ErrorTimeSpan { get; set; }

        public string MessageType { get; set; }

        public int Order { get; set; }

        public TimeSpan WarningTimeSpan { get; set; }

        #endregion
    }
}
