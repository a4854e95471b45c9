namespace Gallerel.MonitoringAgent.RabbitMQ.Models
{
	/// <summary>
	/// Category ids, in the order of MessageQueueCategoryName.
	/// </summary>
	public static class MessageQueueCategories
	{
		public static int RabbitMQNode => 1;
		public static int RabbitMQBroker => 2;
		public static int RabbitMQQueue => 3;
		public static int RabbitMQDisk => 4;
		public static int RabbitMQMemory => 5;
	}
}
