/*
 * Display names for the five category kinds; these match the Name values set in CategoriesHelper.
 */
namespace Gallerel.MonitoringAgent.RabbitMQ.Models
{
    public class MessageQueueCategoryName
    {
        public const string RabbitMQNode = "Node";
        public const string RabbitMQBroker = "Broker";
        public const string RabbitMQQueue = "Queue";
        public const string RabbitMQDisk = "Disk";
        public const string RabbitMQMemory = "Memory";
    }
}
