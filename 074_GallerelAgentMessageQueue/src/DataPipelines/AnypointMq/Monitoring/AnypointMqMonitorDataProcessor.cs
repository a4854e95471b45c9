/*
 * Keeps an in-memory list of Anypoint MQ broker and queue resources up to date from collector
 * messages. ProcessAsync handles the end-of-first-cycle marker and the delete requests before
 * anything else. Any other message becomes a single resource that is merged into Resources by
 * broker name and queue name. Queue resources start as OK and are then judged against their limits
 * by the evaluation helper. A queue with incomplete limits, or a specifically monitored queue
 * reported missing, is stored as UNAVAILABLE. A broker resource's status comes from its
 * availability flag.
 */
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Service;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring;

/// <summary>
/// Processes Anypoint MQ monitoring data and maps it to agent resources.
/// </summary>
public class AnypointMqMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
	/// <summary>
	/// Both texts go to the evaluation helper, one for the age check and one for the depth check on
	/// queue messages.
	/// </summary>
	private const string TimeText = "{0} the message is older than the threshold of {1}";
	private const string DeepText = "{0} the queue depth is above the threshold value for {1} messages";
	private const string SpecificQueueMissingLogText = "This specifically monitored queue was not found in the list of queues to monitor";

	private readonly CategoryTypeService _categoryTypes;
	private readonly AnypointMqQueueEvaluationHelper _evaluationHelper;

	/// <summary>
	/// Shared state keyed by Application plus Name: AddOrUpdate changes entries in place and delete
	/// messages remove them.
	/// </summary>
	public ResourceCollection Resources { get; } = [];

	/// <summary>
	/// Set once the marker message arrives and never reset in this class.
	/// </summary>
	public bool InitialProsessingComplete { get; private set; }

	/// <summary>
	/// Initializes the processor with the services needed for category lookup and evaluation.
	/// </summary>
	public AnypointMqMonitorDataProcessor(CategoryTypeService categoryTypes, AnypointMqQueueEvaluationHelper evaluationHelper)
	{
		_categoryTypes = categoryTypes;
		_evaluationHelper = evaluationHelper;
	}

	/// <summary>
	/// Gets the source type handled by this processor.
	/// </summary>
	public SourceType HandledType => SourceType.MonitoringAnypointMqQueue;

	/// <summary>
	/// Converts a monitoring message to zero or more agent resources depending on its payload.
	/// </summary>
	public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
	{
		// The collector's end-of-first-cycle marker and its deletions of queues no longer listed.
		var queue = message.MonitoringAnypointMqQueueType;
		// The marker is handled first, so it never produces a resource even if other payload
		// fields are set.
		if (queue?.InitialCollectionComplete == true)
		{
			InitialProsessingComplete = true;
			return Task.CompletedTask;
		}

		if (queue?.Delete == true)
		{
			// Removes every entry matching the broker and queue name; if there is no match, the
			// list stays as it is.
			Resources.RemoveAll(r => r.Application == queue.BrokerName && r.Name == queue.QueueName);
			return Task.CompletedTask;
		}

		try
		{
			var specificQueueMissing = message.MonitoringAnypointMqQueueType?.IsMissing == true;

			// A queue payload wins over a broker payload; if both are null, GetBrokerResource
			// returns null and nothing is stored.
			var resource = message.MonitoringAnypointMqQueueType != null
				? !specificQueueMissing
					? GetQueueResource(message.MonitoringAnypointMqQueueType, message.TimeItTookToCreate, message.ResourceUpdateInterval)
					: GetMissingSpecificQueueResource(message.MonitoringAnypointMqQueueType, message)
				: GetBrokerResource(message.MonitoringAnypointMqBrokerType, message);

			if (resource == null)
				return Task.CompletedTask;

			AddOrUpdate(resource);
		}
		catch (Exception)
		{
			throw;
		}

		return Task.CompletedTask;
	}

	private Resource GetBrokerResource(AnypointMqBrokerMonitoringUnionType data, MonitorUnionType message)
	{
		if (data == null)
			return null;

		// A null IsAvailable counts as not available, so null and false both give UNAVAILABLE.
		var statusCode = data.IsAvailable == true
			? ResourceStatusCodeDto.OK
			: ResourceStatusCodeDto.UNAVAILABLE;

		// The broker resource takes its Name from data.QueueName, which makes it share the
		// Application plus Name key with queue entries.
		var resource = new Resource
		{
			Name = data.QueueName,
			Description = string.Empty,
			CategoryId = _categoryTypes.AnypointMqBroker.CategoryId,
			Application = data.BrokerName,
			ApplicationDescription = data.BrokerName,
			StatusCode = statusCode,
			LogText = data.LogText,
			ErrorCode = 0,
			DeleteAfter = ResourceLifetimeHelper.ComputeDeleteAfter(message.TimeItTookToCreate, message.ResourceUpdateInterval)
		};

		return resource;
	}

	private Resource GetQueueResource(AnypointMqQueueMonitoringUnionType data, TimeSpan timeItTookToCreate, TimeSpan resourceUpdateInterval)
	{
		if (data == null)
			return null;

		// Starts as OK with empty log text; GetLimits or the evaluation below may replace both.
		var resource = new Resource
		{
			Name = data.QueueName,
			Description = data.Description ?? string.Empty,
			CategoryId = _categoryTypes.AnypointMqQueue.CategoryId,
			Application = data.BrokerName,
			ApplicationDescription = data.BrokerName,
			StatusCode = ResourceStatusCodeDto.OK,
			LogText = string.Empty,
			ErrorCode = 0,
			DeleteAfter = ResourceLifetimeHelper.ComputeDeleteAfter(timeItTookToCreate, resourceUpdateInterval)
		};

		// This may already set NotAvailable and a log text; in that case the resource is returned
		// without evaluation.
		var quotaTimeLimit = GetLimits(data, resource);
		// Returning here keeps the missing-limits text from being overwritten by an evaluation
		// against default-valued limits.
		if (resource.StatusCode == ResourceStatusCodeDto.UNAVAILABLE)
			return resource;

		(resource.StatusCode, resource.LogText) = _evaluationHelper.EvaluateMessages(quotaTimeLimit, data.OldestMessageTimestampUtc, data.Depth, TimeText, DeepText);

		return resource;
	}

	private Resource GetMissingSpecificQueueResource(AnypointMqQueueMonitoringUnionType data, MonitorUnionType message)
	{
		// No evaluation is done: this resource is always UNAVAILABLE with the fixed missing-queue
		// text.
		return new Resource
		{
			Name = data.QueueName,
			Description = string.Empty,
			CategoryId = _categoryTypes.AnypointMqQueue.CategoryId,
			Application = data.BrokerName,
			ApplicationDescription = data.BrokerName,
			StatusCode = ResourceStatusCodeDto.UNAVAILABLE,
			LogText = SpecificQueueMissingLogText,
			ErrorCode = 0,
			DeleteAfter = ResourceLifetimeHelper.ComputeDeleteAfter(message.TimeItTookToCreate, message.ResourceUpdateInterval)
		};
	}

	private void AddOrUpdate(Resource resource)
	{
		var existing = Resources.FirstOrDefault(r => r.Application == resource.Application && r.Name == resource.Name);
		if (existing != null)
		{
			// Only these four fields are refreshed; Description, CategoryId and
			// ApplicationDescription keep the values from the first message for that key.
			existing.StatusCode = resource.StatusCode;
			existing.LogText = resource.LogText;
			existing.DeleteAfter = resource.DeleteAfter;
			existing.ErrorCode = resource.ErrorCode;
			return;
		}

		Resources.Add(resource);
	}

	private static AnypointMqQuotaTimeLimit GetLimits(AnypointMqQueueMonitoringUnionType data, Resource resource)
	{
		// One missing value is enough: with ErrorLimit 100, WarningLimit null and spans of 10 and
		// 5 minutes, the text ends "values: 100 /  / 00:10:00 / 00:05:00", because null joins as
		// empty.
		if (!data.ErrorLimit.HasValue || !data.WarningLimit.HasValue || !data.ErrorTimeSpan.HasValue || !data.WarningTimeSpan.HasValue)
		{
			resource.StatusCode = ResourceStatusCodeDto.UNAVAILABLE;
			resource.LogText = $"Error missing limits: {string.Join(" / ", [nameof(data.ErrorLimit), nameof(data.WarningLimit), nameof(data.ErrorTimeSpan), nameof(data.WarningTimeSpan)])} values: {string.Join(" / ", [data.ErrorLimit, data.WarningLimit, data.ErrorTimeSpan, data.WarningTimeSpan])}";
		}

		// A missing limit takes its default value; the caller skips evaluation when the status
		// above has been set.
		var quotaTimeLimit = new AnypointMqQuotaTimeLimit
		{
			ErrorLimit = data.ErrorLimit.GetValueOrDefault(),
			WarningLimit = data.WarningLimit.GetValueOrDefault(),
			ErrorTimeSpan = data.ErrorTimeSpan.GetValueOrDefault(),
			WarningTimeSpan = data.WarningTimeSpan.GetValueOrDefault()
		};

		// Returned even when the limits were incomplete; the caller checks the status to decide.
		return quotaTimeLimit;
	}
}
