using Microsoft.ServiceBus.Messaging;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Collections
{
    /// <summary>
    /// Extension Helper Class POCO.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Extension method for List BrokeredMessage objects to set the correct message properties afterwards.
        /// </summary>
        /// <param name="messages">List object.</param>
        /// <param name="key">Custom property key.</param>
        /// <param name="value">Custom property value.</param>
        public static void SetCustomMessageProperties(this List<BrokeredMessage> messages, string key, string value)
        {
            // A null or empty key or value is rejected before any message is touched, so a failed
            // call leaves the whole list untagged.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("Custom property key and/or value can't be empty");
            }

            // A message that already has the key keeps its existing value and is never
            // overwritten, so a second call with a different value changes nothing for it.
            for (var c = messages.Count - 1; c >= 0; c--)
            {
                if (!messages[c].Properties.ContainsKey(key))
                    messages[c].Properties.Add(key, value);
            }
        }

        /// <summary>
        /// Converts name with '/' to '~'. Existed because Web.Api config cant have urls with '/'.
        /// </summary>
        /// <param name="source">Name with '/'.</param>
        /// <returns>Converted Name.</returns>
        public static string ToOriginalNameWithTilde(this string source)
        {
            // Null or empty names throw rather than passing through, so callers must check first.
            if (string.IsNullOrEmpty(source))
                throw new ArgumentNullException("source");

            // A name without '/' is returned as it is, with no new string built.
            if (!source.Contains("/"))
            {
                return source;
            }

            // Every '/' is replaced, for example "topic/subscription" becomes
            // "topic~subscription". A '~' already in the name is not escaped, so the reverse
            // conversion turns it into '/'.
            return source.Replace("/", "~");
        }

        /// <summary>
        /// Converts name with '~' to '/'. Existed because Web.Api config cant have urls with '/'.
        /// </summary>
        /// <param name="source">Name with '~'.</param>
        /// <returns>Converted Name.</returns>
        public static string ToNameWithForwardSlash(this string source)
        {
            // Null or empty names throw, matching the check in the opposite conversion.
            if (string.IsNullOrEmpty(source))
                throw new ArgumentNullException("source");

            if (!source.Contains("~"))
            {
                return source;
            }

            // Every '~' is replaced, for example "topic~subscription" becomes
            // "topic/subscription".
            return source.Replace("~", "/");
        }
    }
}
