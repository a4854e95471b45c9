/*
 * Holds one queue's name, destination name, message count and oldest-message timestamp.
 */
using System;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Data
{
    public class ActiveMQQueueDetails
    {
        public string Name { get; set; }
        public string DestinationName { get; set; }
        public int QueueDepth { get; set; }
        public DateTime MinTimestamp { get; set; }
    }
}
