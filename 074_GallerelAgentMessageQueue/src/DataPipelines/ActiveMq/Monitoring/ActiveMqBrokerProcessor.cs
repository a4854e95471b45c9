/*
 * Keeps an in-memory collection of ActiveMQ broker queue resources up to date from incoming
 * monitor messages. ProcessAsync ignores messages that carry no broker data. While that data's
 * InitialCollectionComplete flag is false, a message either removes the matching resource (Delete)
 * or is turned into a Resource and added or replaced. A message with the flag set changes no
 * resource and only marks InitialProsessingComplete. All work is synchronous, so the returned task
 * is already completed.
 */
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring;
/// <summary>
/// This processor is responsible for processing messages related to the monitoring of ActiveMQ queues.
/// </summary>
public class ActiveMqBrokerProcessor(CategoryTypeService categoryTypes, ILogger<ActiveMqBrokerProcessor> logger) : IMonitorProcessor<MonitorUnionType, SourceType>
{
	private readonly CategoryTypeService _categoryTypes = categoryTypes;
	private readonly ILogger<ActiveMqBrokerProcessor> _logger = logger;

	/// <summary>
	/// Becomes true on the first message whose data reports InitialCollectionComplete; nothing in
	/// this class sets it back to false.
	/// </summary>
	public bool InitialProsessingComplete { get; set; } = false;

	public ResourceCollection Resources { get; } = [];

	public SourceType HandledType => SourceType.MonitoringActiveMqBroker;


	private const string TimeText = "{0} the message is older than the threshold of {1}";
	private const string DeepText = "{0} the queue depth is above the threshold of {1} messages";

	public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
	{
		// Null broker data means the message belongs to another source, so it falls through
		// without touching Resources or the flag.
		if (message.MonitoringActiveMqBrokerType is { } data)
		{
			// Initial collection is now data-driven
			if (!data.InitialCollectionComplete)
			{
				// A delete message never builds a resource, so its LogText and IsAvailable are not
				// read.
				if (data.Delete)
				{
					HandleResourceDeletion(message.MonitoringActiveMqBrokerType);
				}
				else
				{
					var resource = GetBrokerResource(message.MonitoringActiveMqBrokerType);

					AddOrUpdate(resource);
				}
			}
			else
			{
				_logger.LogInformation("Initial collection complete for ActiveMqBroker");
				InitialProsessingComplete = true;
			}
		}

		return Task.CompletedTask;
	}

	private Resource GetBrokerResource(ActiveMqBrokerMonitoringUnionType data)
	{
		// Any IsAvailable value other than exactly true gives Unavailable.
		var statusCode = data.IsAvailable == true
			? ResourceStatusCodeDto.OK
			: ResourceStatusCodeDto.Unavailable;

		// Only an unavailable broker gets its log text wrapped in the connection message; an OK
		// broker passes LogText through unchanged.
		var logText = (statusCode == ResourceStatusCodeDto.Unavailable)
			? $"The system is unable to connect to the ActiveMQ server. Please review the Monitor Agent diagnostic log files for additional information: '{data.LogText}'"
			: data.LogText;

		// The queue name becomes the resource Name and the broker name becomes Application, which
		// together form the lookup key.
		var resource = new Resource()
		{
			Name = data.QueueName,
			Description = string.Empty,
			CategoryId = _categoryTypes.ActiveMqBroker.CategoryId,
			Application = data.BrokerName, // instead of appName managed by EndpointsMessagingBrokerMonitorService.
			ApplicationDescription = data.BrokerName, // Gallerel validates this; should be identical to the Application property.
			StatusCode = statusCode,
			LogText = logText,
			ErrorCode = 0
		};

		return resource;
	}

	private void AddOrUpdate(Resource resource)
	{
		// The match uses only Application and Name. For example, broker "b1" with queue "q1"
		// replaces any entry with that pair, whatever its CategoryId.
		Resources.AddOrReplace(resource, r => r.Application == resource.Application && r.Name == resource.Name);
	}

	private void HandleResourceDeletion(ActiveMqBrokerMonitoringUnionType monitoringActiveMqBrokerType)
	{
		// Unlike AddOrUpdate, removal also requires the ActiveMqBroker category, so an entry with
		// the same broker and queue but another category is kept.
		var removed = Resources.RemoveAll(r => r.Name == monitoringActiveMqBrokerType.QueueName && r.Application == monitoringActiveMqBrokerType.BrokerName && r.CategoryId == _categoryTypes.ActiveMqBroker.CategoryId);

		// A zero count is logged as a warning and is not an error, so repeated or unknown deletes
		// are tolerated.
		if (removed == 0)
		{
			_logger.LogWarning("ActiveMQBroker: Deletion requested, but resource was not found in the list. BrokerName: '{BrokerName}', QueueName: '{QueueName}'", monitoringActiveMqBrokerType.BrokerName, monitoringActiveMqBrokerType.QueueName);
		}
		else
		{
			_logger.LogDebug("ActiveMQBroker: Removed '{BrokerName}' (resource no longer exists)", monitoringActiveMqBrokerType.BrokerName);
		}
	}
}
