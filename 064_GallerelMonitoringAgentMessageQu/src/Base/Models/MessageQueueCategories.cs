namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models
{
    /// <summary>
    /// Message Queue Category Ids.
    /// </summary>
    public static class MessageQueueCategories
    {
        /// <summary>
        /// ActiveMQ Broker Id.
        /// </summary>
        /// <value>Activemq Broker Id.</value>
        public static int ActiveMqBroker { get { return 1; } }

        /// <summary>
        /// ActiveMQ Queue Id.
        /// </summary>
        /// <value>Activemq Queue Id.</value>
        public static int ActiveMqQueue { get { return 2; } }

        /// <summary>
        /// ActiveMQ Topic Id.
        /// </summary>
        /// <value>Activemq Topic Id.</value>
        public static int ActiveMqTopic { get { return 3; } }

        /// <summary>
        /// MSMQ Id.
        /// </summary>
        /// <value>MSMQ Id.</value>
        public static int MSMQ { get { return 20; } }

        /// <summary>
        /// MSMQ Private Queue Id.
        /// </summary>
        /// <value>MSMQ Private Queue Id.</value>
        public static int MSMQPrivateQueue { get { return 21; } }

        /// <summary>
        /// MSMQ Public Queue Id.
        /// </summary>
        /// <value>MSMQ Public Queue Id.</value>
        public static int MSMQPublicQueue { get { return 22; } }

        /// <summary>
        /// MSMQ System Queue Id.
        /// </summary>
        /// <value>MSMQ System Queue Id.</value>
        public static int MSMQSystemQueue { get { return 23; } }

        /// <summary>
        /// MSMQ Journal Queue Id.
        /// </summary>
        /// <value>MSMQ Journal Queue Id.</value>
        public static int MSMQJournalQueue { get { return 24; } }

        /// <summary>
        /// Service Bus Id.
        /// </summary>
        /// <value>Service Bus Id.</value>
        public static int ServiceBus { get { return 10; } }

        /// <summary>
        /// Service Bus Queue Id.
        /// </summary>
        /// <value>Service Bus Queue Id.</value>
        public static int ServiceBusQueue { get { return 11; } }

        /// <summary>
        /// Service Bus Topic Id.
        /// </summary>
        /// <value>Service Bus Topic Id.</value>
        public static int ServiceBusTopic { get { return 12; } }

        /// <summary>
        /// Service Bus Subscription Id.
        /// </summary>
        /// <value>Service Bus Subscription Id.</value>
        public static int ServiceBusTopicSubscription { get { return 13; } }

        /// <summary>
        /// Resource Group Id.
        /// </summary>
        /// <value>Resource Group Id.</value>
        public static int ResourceGroup { get { return 14; } }

        /// <summary>
        /// Service Bus Configuration Id.
        /// </summary>
        /// <value>Service Bus Configuration Id.</value>
        public static int ServiceBusConfiguration { get { return 15; } }

        /// <summary>
        /// AnypointMQ (Broker) Id.
        /// </summary>
        /// <value>AnypointMQ Id.</value>
        public static int AnypointMQ { get { return 100; } }

        /// <summary>
        /// AnypointMQ (Queue) Id.
        /// </summary>
        /// <value>AnypointMQ Id.</value>
        public static int AnypointMQQueue { get { return 101; } }
    }
}
