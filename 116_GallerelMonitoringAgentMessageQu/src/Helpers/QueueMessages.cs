using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers
{
    /// <summary>
    /// Messages retrieved from a Service Bus queue.
    /// </summary>
    public class QueueMessages : ServiceBusMessages
    {
        /// <summary>
        /// constructor.
        /// </summary>
        public QueueMessages()
        {
            // Starts with an empty list so messages can be added without a null check. All counts
            // start at zero.
            Messages = new List<ServiceBusMessage>();
        }
    }
}
