using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers
{
    /// <summary>
    /// Messages is not initialised here, so only the subclasses guarantee a non-null list. The
    /// three counts are separate totals and are not derived from the list.
    /// </summary>
    public class ServiceBusMessages
    {
        /// <summary>
        /// Message.
        /// </summary>
        public List<ServiceBusMessage> Messages { get; set; }

        /// <summary>
        /// Active Count
        /// </summary>
        public long ActiveCount { get; set; }

        /// <summary>
        /// Dead Lettered Count
        /// </summary>
        public long DlCount { get; set; }

        /// <summary>
        /// Scheduled Count
        /// </summary>
        public long ScheduledCount { get; set; }
    }
}
