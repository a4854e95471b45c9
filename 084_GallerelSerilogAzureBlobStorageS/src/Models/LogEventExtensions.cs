using System.Collections.Generic;
using System.Linq;
using Serilog.Events;

namespace Gallerel.Serilog.Models {
    public static class LogEventExtensions {
        /// <summary>
        /// A copy of the event whose properties named in replaceRules carry the rule's text instead,
        /// for rendering the log text; the event itself is unchanged.
        /// </summary>
        public static LogEvent FilterLogEventForRendering(this LogEvent logEvent, IDictionary<string, string> replaceRules) {
            return new LogEvent(logEvent.Timestamp, logEvent.Level, logEvent.Exception, logEvent.MessageTemplate,
                logEvent.Properties.Select(p => new LogEventProperty(p.Key,
                    replaceRules.TryGetValue(p.Key, out var text) ? new ScalarValue(text) : p.Value)));
        }
    }
}
