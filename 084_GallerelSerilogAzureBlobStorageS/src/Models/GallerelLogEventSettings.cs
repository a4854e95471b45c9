using System.Collections.Generic;

namespace Gallerel.Serilog.Models {
    /// <summary>
    /// Settings a Gallerel sink applies to every event.
    /// </summary>
    public class GallerelLogEventSettings {
        public int? LogAgentValueId { get; set; }
        public bool LogOnlyMessagesWithBody { get; set; }

        /// <summary>
        /// Property name to the text rendered in its place in the log text.
        /// </summary>
        public Dictionary<string, string> ReplaceRules { get; set; } = new();

        /// <summary>
        /// Keeps message bodies out of the rendered log text unless a rule for them is already set.
        /// </summary>
        public GallerelLogEventSettings AddDefaultReplaceRules() {
            ReplaceRules.TryAdd(GallerelLogEvent.BodyProperty, "[" + GallerelLogEvent.BodyProperty + "]");
            ReplaceRules.TryAdd(GallerelLogEvent.BodiesProperty, "[" + GallerelLogEvent.BodiesProperty + "]");
            return this;
        }
    }
}
