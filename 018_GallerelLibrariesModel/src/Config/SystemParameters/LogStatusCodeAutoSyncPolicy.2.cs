using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// Per-message-type policy for LogStatusCode auto-synchronisation.
    /// Only `default` and `messageTypes` are mapped; JSON.NET ignores further properties.
    /// </summary>
    public class LogStatusCodeAutoSyncPolicy
    {
        /// <summary>
        /// Fallback for message types without an override.
        /// </summary>
        [JsonProperty("default", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public LogStatusCodeAutoSyncMode Default { get; set; }

        /// <summary>
        /// MessageTypeName patterns (exact name, or with "*" wildcards) mapped to
        /// a mode. Matching is case-insensitive; the first match in
        /// enumeration order wins.
        /// </summary>
        [JsonProperty("messageTypes")]
        public Dictionary<string, LogStatusCodeAutoSyncMode> MessageTypes { get; set; }
            = new Dictionary<string, LogStatusCodeAutoSyncMode>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Validates the policy; throws ArgumentException for unusable content.
        /// </summary>
        public void Validate()
        {
            // A "messageTypes": null in the JSON replaces the dictionary with null; this restores
            // an empty case-insensitive map.
            if (this.MessageTypes == null)
            {
                // When MessageTypes was null the method returns right after restoring it, since an
                // empty map has no keys to check.
                this.MessageTypes = new Dictionary<string, LogStatusCodeAutoSyncMode>(StringComparer.OrdinalIgnoreCase);
                return;
            }

            foreach (string key in this.MessageTypes.Keys)
            {
                if (string.IsNullOrWhiteSpace(key))
                {
                    throw new ArgumentException("Message type override keys must not be empty.");
                }
            }
        }

        /// <summary>
        /// Resolves the mode for a message type: the first matching pattern wins,
        /// otherwise <see cref="Default"/> is returned.
        /// </summary>
        public LogStatusCodeAutoSyncMode GetModeForMessageType(string messageTypeName)
        {
            // Validate restores a null MessageTypes, but GetModeForMessageType may run without it,
            // so a null map means every type gets Default.
            if (this.MessageTypes == null)
            {
                return this.Default;
            }

            // A null or blank message type skips pattern matching and always resolves to Default.
            if (!string.IsNullOrWhiteSpace(messageTypeName))
            {
                // First-match order follows Dictionary enumeration, which is not a documented
                // guarantee, so overlapping wildcards like "Order*" and "*Invoice" should not
                // depend on it.
                foreach (KeyValuePair<string, LogStatusCodeAutoSyncMode> entry in this.MessageTypes)
                {
                    if (IsMatch(entry.Key, messageTypeName))
                    {
                        return entry.Value;
                    }
                }
            }

            return this.Default;
        }

        /// <summary>
        /// Translates a pattern (plain name or "*" wildcard) into a case-insensitive
        /// regex match. A one-second timeout guards against pathological patterns
        /// that would otherwise stall the resolver.
        /// </summary>
        private static bool IsMatch(string pattern, string candidate)
        {
            // Escaping turns * into \*, which is then widened to .*; every other character matches
            // literally. For example, "Ord*.v1" becomes ^Ord.*\.v1$.
            string regex = "^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$";
            // A timeout throws RegexMatchTimeoutException; nothing here catches it, so the
            // exception reaches the caller rather than returning Default.
            return Regex.IsMatch(candidate, regex, RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
        }
    }
}
