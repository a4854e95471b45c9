/*
 * Plain data holder for one ActiveMQ entry: a name, a destination name, an integer queue depth and
 * a minimum timestamp.
 */
using System;

namespace Gallerel.MonitoringAgent.MessageQueue.Models.Data
{
    public class ActiveMQDetail
    {
        public String Name { get; set; }

        public String DestinationName { get; set; }

        public Int32 QueueDepth { get; set; }

        public DateTime MinTimestamp { get; set; }
    }
}
