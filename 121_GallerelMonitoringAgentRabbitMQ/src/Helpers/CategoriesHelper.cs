/*
 * Builds the category records for the five kinds of RabbitMQ item the agent reports: node, queue,
 * broker, disk and memory. Each method pairs an id from MessageQueueCategories with a fixed name
 * and description. It returns a new Category on every call, so callers may change the result
 * freely.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.RabbitMQ.Models;

namespace Gallerel.MonitoringAgent.RabbitMQ.Helpers
{
	public static class CategoriesHelper
	{
		internal static Category CreateCategoryRabbitMQNode()
		{
			return new Category()
			{
				CategoryId = MessageQueueCategories.RabbitMQNode,
				Name = "Node",
				Description = "RabbitMQ node provide queuing services to applications, and manages the queues that belong to them"
			};
		}

		internal static Category CreateCategoryRabbitMQQueue()
		{
			return new Category()
			{
				CategoryId = MessageQueueCategories.RabbitMQQueue,
				Name = "Queue",
				Description = "A RabbitMQ MQ queue is a named object on which applications can put messages, and from which applications can get messages"
			};
		}

		/// <summary>
		/// Despite the method name, this builds the Broker category, using the RabbitMQBroker id.
		/// </summary>
		internal static Category CreateCategoryRabbitMQCluster()
		{
			return new Category()
			{
				CategoryId = MessageQueueCategories.RabbitMQBroker,
				Name = "Broker",
				Description = "RabbitMQ broker is logical grouping of several nodes"
			};
		}

		internal static Category CreateCategoryRabbitMQDisk()
		{
			return new Category()
			{
				CategoryId = MessageQueueCategories.RabbitMQDisk,
				Name = "Disk",
				Description = "RabbitMQ disk is a brokers available disk space"
			};
		}

		internal static Category CreateCategoryRabbitMQMemory()
		{
			return new Category()
			{
				CategoryId = MessageQueueCategories.RabbitMQMemory,
				Name = "Memory",
				Description = "RabbitMQ memory is a brokers available memory"
			};
		}
	}
}
