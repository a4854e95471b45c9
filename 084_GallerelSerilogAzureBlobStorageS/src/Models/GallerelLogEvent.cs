/*
 * Turns one Serilog event into the record a Gallerel sink delivers. The caller supplies the
 * rendered text, while the timestamp and LogAgentValueId are copied. Body, Bodies and both ids
 * come from event properties through ToBytes and ToGuid, which fall back to null or Guid.Empty
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Serilog.Events;

namespace Gallerel.Serilog.Models {
    /// <summary>
    /// A Serilog event as a Gallerel log event; Body, Bodies, LocalInterchangeId and
    /// ServiceInstanceActivityId come from the event's properties of those names.
    /// </summary>
    public class GallerelLogEvent {
        public const string BodyProperty = "Body";
        public const string BodiesProperty = "Bodies";

        public int? LogAgentValueId { get; set; }
        public DateTimeOffset LogDateTime { get; set; }
        public string LogText { get; set; }
        public byte[]? Body { get; set; }
        public List<byte[]>? Bodies { get; set; }
        public Guid LocalInterchangeId { get; set; }
        public Guid ServiceInstanceActivityId { get; set; }

        public GallerelLogEvent(string logText, LogEvent logEvent, GallerelLogEventSettings settings) {
            LogText = logText;
            LogDateTime = logEvent.Timestamp;
            LogAgentValueId = settings.LogAgentValueId;
            Body = ToBytes(logEvent.Properties.GetValueOrDefault(BodyProperty));
            // Elements that are neither byte[] nor string are dropped, so Bodies can be shorter
            // than the logged sequence; it is null when the property is absent or is not a
            // sequence.
            Bodies = (logEvent.Properties.GetValueOrDefault(BodiesProperty) as SequenceValue)?.Elements
                .Select(ToBytes).OfType<byte[]>().ToList();
            LocalInterchangeId = ToGuid(logEvent.Properties.GetValueOrDefault(nameof(LocalInterchangeId)));
            ServiceInstanceActivityId = ToGuid(logEvent.Properties.GetValueOrDefault(nameof(ServiceInstanceActivityId)));
        }

        /// <summary>
        /// A string is encoded as UTF-8, so "ab" becomes the two bytes 0x61 0x62.
        /// </summary>
        private static byte[]? ToBytes(LogEventPropertyValue? value) => (value as ScalarValue)?.Value switch {
            byte[] bytes => bytes,
            string text => Encoding.UTF8.GetBytes(text),
            _ => null
        };

        /// <summary>
        /// A string like "abc" fails TryParse and gives Guid.Empty.
        /// </summary>
        private static Guid ToGuid(LogEventPropertyValue? value) => (value as ScalarValue)?.Value switch {
            Guid guid => guid,
            string text when Guid.TryParse(text, out var guid) => guid,
            _ => Guid.Empty
        };
    }
}
