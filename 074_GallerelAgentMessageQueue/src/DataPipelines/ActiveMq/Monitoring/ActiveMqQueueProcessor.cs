/*
 * Keeps the Resources collection in step with ActiveMQ queue monitoring messages. ProcessAsync
 * reads the queue payload and checks its flags in a fixed order: the initial-collection marker
 * wins over a delete, and a delete wins over a missing-queue report; anything else is a regular
 * queue reading. A delete removes matching resources, and a missing report stores an error
 * resource. A reading builds a resource whose status comes from GetLimits and then the evaluation
 * helper, and AddOrUpdate then stores it. All work is synchronous and the returned task is already
 * complete.
 */
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Models;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;


namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring;

public class ActiveMqQueueProcessor(
    CategoryTypeService categoryTypes,
    ActiveMqQueueEvaluationHelper evaluationHelper,
    ILogger<ActiveMqQueueProcessor> logger
) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Becomes true when a payload with InitialCollectionComplete arrives; nothing in this class
    /// sets it back to false.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }
    /// <summary>
    /// The monitored state; each incoming payload adds, replaces or removes entries here in place.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Format templates with two placeholders, passed to the evaluation helper for the message-age
    /// and queue-depth checks.
    /// </summary>
    private const string TimeText = "{0} the message is older than the threshold of {1}";
    private const string DeepText = "{0} the queue depth is above the threshold of {1} messages";
    private const string SpecificQueueMissingLogText = "This specifically monitored queue was not found in the list of queues to monitor";
    readonly CategoryTypeService _categoryTypes = categoryTypes;
    readonly ActiveMqQueueEvaluationHelper _evaluationHelper = evaluationHelper;
    readonly ILogger<ActiveMqQueueProcessor> _logger = logger;

    /// <summary>
    /// Always reports SourceType.MonitoringActiveMqQueue, the only payload type this processor
    /// reads.
    /// </summary>
    public SourceType HandledType { get => SourceType.MonitoringActiveMqQueue; }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var data = message.MonitoringActiveMqQueueType;

        // A message without a queue payload is only logged, and Resources is left unchanged.
        if (data is not null)
        {
            if (data.InitialCollectionComplete)
            {
                _logger.LogDebug("Initial collection complete for ActiveMqQueue");
                InitialProsessingComplete = true;
            }
            else if (data.Delete)
            {
                HandleResourceDeletion(message.MonitoringActiveMqQueueType);
            }
            else if (data.IsMissing)
            {
                Resource missingQueueResource = GetMissingSpecificQueueResource(message.MonitoringActiveMqQueueType);
                AddOrUpdate(missingQueueResource);
            }
            else
            {
                Resource queueResource = GetQueueResource(message.MonitoringActiveMqQueueType);
                AddOrUpdate(queueResource);
            }
        }
        else
        {
            _logger.LogWarning("Received message with null MonitoringActiveMqQueueType");
        }

        return Task.CompletedTask;
    }

    private void HandleResourceDeletion(ActiveMqQueueMonitoringUnionType monitoringActiveMqQueueType)
    {
        // Deletion matches on queue name, broker name and the ActiveMQ queue category, and removes
        // every match; zero matches only logs a warning.
        int resourcesRemoved = Resources.RemoveAll(r => r.Name == monitoringActiveMqQueueType.QueueName &&
                                                        r.Application == monitoringActiveMqQueueType.BrokerName &&
                                                        r.CategoryId == _categoryTypes.ActiveMqQueue.CategoryId);

        if (resourcesRemoved == 0)
        {
            _logger.LogWarning("ActiveMQQueue: Deletion requested, but resource was not found in the list");
        }
        else
        {
            _logger.LogDebug(
                "ActiveMQQueue: Removed '{BrokerName}/{QueueName}' (resource no longer exists)",
                monitoringActiveMqQueueType.BrokerName, monitoringActiveMqQueueType.QueueName);
        }
    }

    private Resource GetQueueResource(ActiveMqQueueMonitoringUnionType data)
    {
        Resource resource = new()
        {
            Name = data.QueueName,
            Description = data.Description ?? string.Empty,
            CategoryId = _categoryTypes.ActiveMqQueue.CategoryId,
            Application = data.BrokerName,
            ApplicationDescription = data.BrokerName,
            StatusCode = ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0,
        };

        // GetLimits may already set an error status and text on the resource; the resource is then
        // returned as it is, otherwise the evaluation result replaces both.
        ActiveMqQuotaTimeLimit? limitsOk = GetLimits(data, resource);
        // Returning here keeps the evaluation from running against the zero values that GetLimits
        // substitutes for missing limits.
        if (resource.StatusCode == ResourceStatusCodeDto.Error)
        {
            return resource;
        }
        (resource.StatusCode, resource.LogText) = _evaluationHelper.EvaluateMessages(
            limitsOk, data.OldestMessageTimestampUtc, data.Depth, TimeText, DeepText, data.EvaluationTypeEnum);
        return resource;
    }

    /// <summary>
    /// Builds an error resource for a queue reported missing; the payload's description and limits
    /// are ignored and ErrorCode stays 0.
    /// </summary>
    private Resource GetMissingSpecificQueueResource(ActiveMqQueueMonitoringUnionType data)
    {
        Resource resource = new()
        {
            Name = data.QueueName,
            Description = string.Empty,
            CategoryId = _categoryTypes.ActiveMqQueue.CategoryId,
            Application = data.BrokerName,
            ApplicationDescription = data.BrokerName,
            StatusCode = ResourceStatusCodeDto.Error,
            LogText = SpecificQueueMissingLogText,
            ErrorCode = 0,
        };

        return resource;
    }

    /// <summary>
    /// The match uses broker and queue name only, not the category, unlike the deletion predicate.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        // Find existing resource based on application and name
        this.Resources.AddOrReplace(resource, r => r.Application == resource.Application && r.Name == resource.Name);
    }

    /// <summary>
    /// Always returns a limits object. When any of the four limits is null, it marks the resource
    /// as Error and sets a text listing the four limit names and then their values in the same
    /// order, and each null limit becomes zero in the returned object. EvaluationType, WarningQuota
    /// and ErrorQuota are not set here and keep their defaults.
    /// </summary>
    private static ActiveMqQuotaTimeLimit GetLimits(ActiveMqQueueMonitoringUnionType data, Resource resource)
    {
        if (!data.ErrorLimit.HasValue
            || !data.WarningLimit.HasValue
            || !data.ErrorTimeSpan.HasValue
            || !data.WarningTimeSpan.HasValue)
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = new StringBuilder()
                .Append("Error missing limits: ")
                .Append(string.Join(" / ", [nameof(data.ErrorLimit), nameof(data.WarningLimit), nameof(data.ErrorTimeSpan), nameof(data.WarningTimeSpan)]))
                .Append(" values: ")
                .Append(string.Join(" / ", [data.ErrorLimit, data.WarningLimit, data.ErrorTimeSpan, data.WarningTimeSpan]))
                .ToString();
        }

        return new ActiveMqQuotaTimeLimit()
        {
            ErrorLimit = data.ErrorLimit.GetValueOrDefault(),
            WarningLimit = data.WarningLimit.GetValueOrDefault(),
            ErrorTimeSpan = data.ErrorTimeSpan.GetValueOrDefault(),
            WarningTimeSpan = data.WarningTimeSpan.GetValueOrDefault(),
        };
    }
}
