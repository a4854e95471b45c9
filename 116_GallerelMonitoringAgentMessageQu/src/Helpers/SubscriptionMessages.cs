/*
 * Extends ServiceBusMessages, starting Messages as an empty list.
 */
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers
{
    public class SubscriptionMessages : ServiceBusMessages
    {
        public SubscriptionMessages()
        {
            // Lets callers add messages without first checking for null.
            Messages = new List<ServiceBusMessage>();
        }
    }
}
