namespace Gallerel.MonitoringAgent.MessageQueue.Models
{
    /// <summary>
    /// Message Queue Category Names.
    /// </summary>
    public static class MessageQueueCategoryName
    {
        /// <summary>
        /// ActiveMQ Broker.
        /// </summary>
        public const string ActiveMqBroker = "ActiveMQ Broker";

        /// <summary>
        /// ActiveMQ Queue.
        /// </summary>
        public const string ActiveMqQueue = "ActiveMQ Queue";

        /// <summary>
        /// ActiveMQ Topic.
        /// </summary>
        public const string ActiveMqTopic = "ActiveMQ Topic";

        /// <summary>
        /// MSMQ.
        /// </summary>
        public const string MSMQ = "MSMQ";

        /// <summary>
        /// MSMQ Private Queue.
        /// </summary>
        public const string MSMQPrivateQueue = "MSMQ Private Queue";

        /// <summary>
        /// MSMQ Public Queue.
        /// </summary>
        public const string MSMQPublicQueue = "MSMQ Public Queue";

        /// <summary>
        /// MSMQ System Queue.
        /// </summary>
        public const string MSMQSystemQueue = "MSMQ System Queue";

        /// <summary>
        /// MSMQ Journal Queue.
        /// </summary>
        public const string MSMQJournalQueue = "MSMQ Journal Queue";

        /// <summary>
        /// Service Bus.
        /// </summary>
        public const string ServiceBus = "Service Bus";

        /// <summary>
        /// Service Bus Queue.
        /// </summary>
        public const string ServiceBusQueue = "Service Bus Queue";

        /// <summary>
        /// Service Bus Topic.
        /// </summary>
        public const string ServiceBusTopic = "Service Bus Topic";

        /// <summary>
        /// Service Bus Subscription.
        /// </summary>
        public const string ServiceBusTopicSubscription = "Service Bus Topic Subscription";

        /// <summary>
        /// Resource Group.
        /// </summary>
        public const string ResourceGroup = "Resource Group";

        /// <summary>
        /// Azure Subscription.
        /// </summary>
        public const string AZURESUBSCRIPTION = "Azure Subscription";

        /// <summary>
        /// AnypointMQ (Broker).
        /// </summary>
        public const string AnypointMQ = "AnypointMQ";

        /// <summary>
        /// AnypointMQ (Queue).
        /// </summary>
        public const string AnypointMQQueue = "AnypointMQ Queue";
    }
}
