/*
 * Adds one custom property to every brokered message in a list, skipping messages that already
 * have that key.
 */
using Microsoft.ServiceBus.Messaging;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Collections
{
    public static class ListExtensions
    {
        public static void SetCustomMessageProperties(this List<BrokeredMessage> messages, string key, string value)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                throw new ArgumentNullException("Custom property key and/or value can't be empty");

            // A message already holding the key keeps its own value, so no entry is overwritten.
            for (var i = messages.Count - 1; i >= 0; i--)
                if (!messages[i].Properties.ContainsKey(key))
                    messages[i].Properties.Add(key, value);
        }
    }
}
