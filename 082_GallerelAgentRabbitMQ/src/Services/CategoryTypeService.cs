/*
 * Supplies a fixed list of six monitoring categories: Node, Broker, Queue, Disk and Memory with
 * ids 1 to 5, and AI Diagnostics with id 100. Each category is created once per service instance
 * and held in a get-only property. GetCategories returns those same instances in a fixed order.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.RabbitMQ.Services;

public class CategoryTypeService : ICategoryTypeService
{
	/// <summary>
	/// Returns the categories relevant for this agent.
	/// </summary>
	public IEnumerable<CategoryDto> GetCategories()
	{
		// A new sequence is built on each call, but it reuses the property instances, and this
		// order is the order callers receive.
		return [this.RabbitMqNode, this.RabbitMqBroker, this.RabbitMqQueue, this.RabbitMqDisk, this.RabbitMqMemory, this.AiDiagnostics];
	}

	public CategoryDto RabbitMqNode { get; } = new()
	{
		CategoryId = 1,
		Name = "Node",
		Description = "RabbitMQ node providing queuing services"
	};

	public CategoryDto RabbitMqBroker { get; } = new()
	{
		CategoryId = 2,
		Name = "Broker",
		Description = "RabbitMQ broker/cluster overview"
	};

	public CategoryDto RabbitMqQueue { get; } = new()
	{
		CategoryId = 3,
		Name = "Queue",
		Description = "RabbitMQ queue metrics"
	};

	public CategoryDto RabbitMqDisk { get; } = new()
	{
		CategoryId = 4,
		Name = "Disk",
		Description = "RabbitMQ node disk usage"
	};

	public CategoryDto RabbitMqMemory { get; } = new()
	{
		CategoryId = 5,
		Name = "Memory",
		Description = "RabbitMQ node memory usage"
	};

	/// <summary>
	/// Id 100 sits apart from the contiguous 1–5 range used by the other categories.
	/// </summary>
	public CategoryDto AiDiagnostics { get; } = new()
	{
		CategoryId = 100,
		Name = "AI Diagnostics",
		Description = "AI-based diagnostics and log analysis"
	};
}
