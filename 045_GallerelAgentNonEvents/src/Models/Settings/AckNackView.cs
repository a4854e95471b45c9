/*
 * Settings for an AckNak view. It adds to BaseView a clear time, endpoint matching, a group cap,
 * search limits and the expected events to match.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.NonEvents.Models.Settings
{
    public class AckNackView : BaseView
    {
        public bool DelayedWarningEnabled { get; set; }

        [JsonConverter(typeof(EmptyStringToNullDateTimeOffsetConverter))]
        public DateTimeOffset? ClearDateTimeUTC { get; set; }

        // Endpoint Matching toggle for AckNak - when true, the agent treats the second
        // (status) message’s OriginatorApplicationId/Endpoint as the matching key instead
        // of the row's From application/endpoint. Default false for backward compatibility.
        public bool EndPointMatching { get; set; }

        // Max Events In Group — optional pair (enabled + two thresholds) that caps
        // how many expected messages may share the dimensional group key
        // (originatorApplicationId, endpointUri, status, responseReason) inside the
        // current search window. Defaults are off / null so existing consumers keep
        // working unchanged.
        public bool MaxEventsInGroupEnabled { get; set; }
        /// <summary>
        /// Both thresholds are nullable, so a missing threshold stays distinct from zero.
        /// </summary>
        public int? MaxEventsInGroupErrorThreshold { get; set; }
        public int? MaxEventsInGroupWarningThreshold { get; set; }

        public int SearchMaxNumberOfGroups { get; set; }
        /// <summary>
        /// A TimeSpan, which System.Text.Json writes and reads in its standard constant format.
        /// </summary>
        public TimeSpan SearchTimeSpan { get; set; }
        public List<ExpectedEvent> MatchingEvents { get; set; } = [];

        // Advanced segmentation: the expected events grouped into ordered segments, each of which
        // may repeat within a correlation group.
        public bool AdvancedSegmentation { get; set; }
        public List<MatchingSegment> Segments { get; set; } = [];
    }
}
