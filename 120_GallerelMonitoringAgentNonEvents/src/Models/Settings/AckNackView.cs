/*
 * Ack/nak view settings on top of the shared view fields: matching events with their own warning
 * and error spans, per-group thresholds and the search window.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
{
    public class AckNackView : BaseView
    {
        #region Properties

        public DateTime? ClearDateTimeUTC { get; set; }
        
        public bool DelayedWarningEnabled { get; set; }
        
        public bool EndPointMatching { get; set; }
        
        public List<MatchingEvent> MatchingEvents { get; set; }
        
        public bool MaxEventsInGroupEnabled { get; set; }
        
        public int? MaxEventsInGroupErrorThreshold { get; set; }
        
        public int? MaxEventsInGroupWarningThreshold { get; set; }
        
        public int SearchMaxNumberOfGroups { get; set; }
        
        public TimeSpan SearchTimeSpan { get; set; }
        
        /// <summary>
        /// JsonIgnore keeps this derived value out of serialized settings.
        /// </summary>
        [JsonIgnore]
        public TimeSpan Grace
        {
            get
            {
                // Always the second set in MatchingEvents.
                // Sanity Check!
                if (this.MatchingEvents == null || this.MatchingEvents.Count < 2)
                {
                    return TimeSpan.Zero;
                }
                
                // Grace is the smaller of the second matching event's warning and error spans.
                // With the defaults of 15 and 30 minutes it is 15 minutes, and when there are
                // fewer than two events it is zero.
                if(this.MatchingEvents[1].WarningTimeSpan <= this.MatchingEvents[1].ErrorTimeSpan)
                {
                    return this.MatchingEvents[1].WarningTimeSpan;
                }
                
                return this.MatchingEvents[1].ErrorTimeSpan;
            }
        }

        #endregion
    }
}
