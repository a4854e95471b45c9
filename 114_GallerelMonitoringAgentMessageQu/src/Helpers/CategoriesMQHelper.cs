/*
 * Builds the two ActiveMQ Category descriptors, pairing each MessageQueueCategories identifier
 * with a fixed display name and a fixed description.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;

namespace Gallerel.MonitoringAgent.MessageQueue.Helpers
{
    public static class CategoriesMQHelper
    {
        /// <summary>
        /// Each call builds a new Category object, so a caller can change the result without
        /// touching any other caller's copy.
        /// </summary>
        internal static Category CreateCategoryActiveMqQueue()
        {
            return new Category(){CategoryId = MessageQueueCategories.ActiveMqQueue, Name = "ActiveMQ Queue", Description = "A JMS Queue implements load balancer semantics. A single message will be received by exactly one consumer."};
        }

        internal static Category CreateCategoryActiveMqBroker()
        {
            return new Category() { CategoryId = MessageQueueCategories.ActiveMqBroker, Name = "ActiveMQ Broker", Description = "Active MQ Broker" };
        }
    }
}
