/*
 * Turns ActiveMQ monitoring messages into Resource entries and keeps them in a list that persists
 * across calls. ProcessAsync picks one of three builders: broker data when the message carries no
 * queue data, a limit-based evaluation when queue data is present and not flagged missing, or a
 * fixed error entry when it is flagged missing. Queue evaluation first checks that all four limits
 * are set and only then asks the evaluation helper for status and log text. AddOrUpdate then
 * merges each built entry into a matching one or appends it.
 */
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Configuration.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Messaging.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Extensions;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Contracts.Messaging;
using Gallerel.Libraries.Contracts.Processors;
using Gallerel.Libraries.Models.Generic;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring
{
    public class ActiveMqMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
    {
        /// <summary>
        /// Entries accumulate across calls and are matched on Application and Name only, so
        /// CategoryId plays no part in deciding whether an entry is updated or added.
        /// </summary>
        public List<Resource> Resources { get; } = [];

        /// <summary>
        /// Passed to the evaluation helper as a template together with DeepText; both hold two
        /// format placeholders.
        /// </summary>
        private const string TimeText = "{0} the message is older than the threshold of {1}";
        private const string DeepText = "{0} the queue depth is above the threshold value for {1} messages";
        private const string SpecificQueueMissingLogText = "This specifically monitored queue was not found in the list of queues to monitor";
        private readonly CategoryTypeService _categoryTypes;
        private readonly ActiveMqQueueEvaluationHelper _evaluationHelper;

        public ActiveMqMonitorDataProcessor(
            CategoryTypeService categoryTypes,
            ActiveMqQueueEvaluationHelper evaluationHelper)
        {
            _categoryTypes = categoryTypes;
            _evaluationHelper = evaluationHelper;
        }

        public SourceType HandledType => SourceType.MonitoringActiveMq;

        public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
        {
            try
            {
                // Absent queue data counts as not missing, so that case falls to the null arm
                // below instead of the missing-queue arm.
                bool isMissing = message.MonitoringActiveMqQueueType?.IsMissing ?? false;

                // The arms are tried in order: null queue data means a broker message, present
                // data passing the guard is evaluated, and anything left is a queue flagged
                // missing.
                Resource? resource = message.MonitoringActiveMqQueueType switch
                {
                    null => GetBrokerResource(message.MonitoringActiveMqBrokerType, message),
                    _    when !isMissing => GetQueueResource(message.MonitoringActiveMqQueueType, message.TimeItTookToCreate, message.ResourceUpdateInterval),
                    _    => GetMissingSpecificQueueResource(message.MonitoringActiveMqQueueType, message)
                };

                // Only the broker path can yield null here, when the message carries neither queue
                // nor broker data; nothing is stored then.
                if (resource is null)
                    return Task.CompletedTask;

                AddOrUpdate(resource);
            }
            catch (Exception)
            {
                // The method is not async, so any exception reaches the caller directly instead of
                // through the returned task.
                throw;
            }

            return Task.CompletedTask;
        }

        private Resource? GetBrokerResource(ActiveMqBrokerMonitoringUnionType? data, MonitorUnionType message)
        {
            if (data == null)
                return null;

            // Comparing with true maps both false and an unset value to Error.
            ResourceStatusCodeDto statusCodeDto = data.IsAvailable == true
                ? ResourceStatusCodeDto.OK
                : ResourceStatusCodeDto.Error;

            var resource = new Resource
            {
                Name = data.QueueName,
                Description = string.Empty,
                CategoryId = _categoryTypes.ActiveMqBroker.CategoryId,
                Application = data.BrokerName,
                ApplicationDescription = data.BrokerName,
                StatusCode = statusCodeDto,
                LogText = data.LogText,
                ErrorCode = 0,
                DeleteAfter = ResourceLifetimeHelper.ComputeDeleteAfter(message.TimeItTookToCreate, message.ResourceUpdateInterval, 2),
            };

            return resource;
        }

        private Resource? GetQueueResource(ActiveMqQueueMonitoringUnionType? data, TimeSpan timeItTookToCreate, TimeSpan resourceUpdateInterval)
        {
            // Missing data.
            if (data == null)
                return null;

            var resource = new Resource
            {
                Name = data.QueueName,
                Description = data.Description ?? string.Empty,
                CategoryId = _categoryTypes.ActiveMqQueue.CategoryId,
                Application = data.BrokerName,
                ApplicationDescription = data.BrokerName,
                StatusCode = ResourceStatusCodeDto.OK,
                LogText = string.Empty,
                ErrorCode = 0,
                DeleteAfter = ResourceLifetimeHelper.ComputeDeleteAfter(timeItTookToCreate, resourceUpdateInterval, 2),
            };

            // GetLimits can set StatusCode and LogText on the resource as a side effect; the check
            // below relies on that.
            ActiveMqQuotaTimeLimit limit = GetLimits(data, resource);
            // Returning here keeps the missing-limits text, which the evaluation call would
            // otherwise overwrite.
            if (resource.StatusCode == ResourceStatusCodeDto.Error)
                return resource;

            (resource.StatusCode, resource.LogText) = _evaluationHelper.EvaluateMessages(
                limit,
                data.OldestMessageTimestampUtc,
                data.Depth != null ? (long?)data.Depth : null,
                TimeText,
                DeepText,
                data.EvaluationTypeEnum);

            return resource;
        }

        /// <summary>
        /// Only reached from the switch's last arm, where the queue data is known to be non-null.
        /// </summary>
        private Resource? GetMissingSpecificQueueResource(ActiveMqQueueMonitoringUnionType data, MonitorUnionType message)
        {
            var resource = new Resource
            {
                Name = data.QueueName,
                Description = string.Empty,
                CategoryId = _categoryTypes.ActiveMqQueue.CategoryId,
                Application = data.BrokerName,
                ApplicationDescription = data.BrokerName,
                StatusCode = ResourceStatusCodeDto.Error,
                LogText = SpecificQueueMissingLogText,
                ErrorCode = 0,
                DeleteAfter = ResourceLifetimeHelper.ComputeDeleteAfter(message.TimeItTookToCreate, message.ResourceUpdateInterval, 2),
            };
            return resource;
        }

        /// <summary>
        /// Adds a new resource or updates an existing one in the Resources collection.
        /// </summary>
        /// <param name="resource">The resource to add or update.</param>
        /// <remarks>
        /// If a resource with matching Application and Name exists, it updates:
        /// - StatusCode
        /// - LogText
        /// - DeleteAfter
        /// - ErrorCode
        /// Otherwise, adds the new resource to the collection.
        /// </remarks>
        private void AddOrUpdate(Resource resource)
        {
            // Only the first match is updated, and only the four fields below; Description and
            // CategoryId keep their first values and the new object is dropped.
            Resource? foundResource = Resources.FirstOrDefault(r => r.Application == resource.Application && r.Name == resource.Name);
            if (foundResource is not null)
            {
                foundResource.StatusCode = resource.StatusCode;
                foundResource.LogText = resource.LogText;
                foundResource.DeleteAfter = resource.DeleteAfter;
                foundResource.ErrorCode = resource.ErrorCode;
                return;
            }

            Resources.Add(resource);
        }

        private static ActiveMqQuotaTimeLimit GetLimits(ActiveMqQueueMonitoringUnionType data, Resource resource)
        {
            // A single unset value is enough to mark the queue as Error.
            if (!data.ErrorLimit.HasValue ||
                !data.WarningLimit.HasValue ||
                !data.ErrorTimeSpan.HasValue ||
                !data.WarningTimeSpan.HasValue)
            {
                resource.StatusCode = ResourceStatusCodeDto.Error;
                // string.Join writes unset values as empty text, so ErrorLimit 10 with the other
                // three unset yields values "10 /  /  / ".
                resource.LogText = "Error missing limits: " + string.Join(" / ", "ErrorLimit", "WarningLimit", "ErrorTimeSpan", "WarningTimeSpan") + " values: " + string.Join(" / ", data.ErrorLimit, data.WarningLimit, data.ErrorTimeSpan, data.WarningTimeSpan);
            }

            // Limits are built even after an error, with unset values as their defaults, but the
            // caller returns before using them.
            var limit = new ActiveMqQuotaTimeLimit
            {
                ErrorLimit = data.ErrorLimit.GetValueOrDefault(),
                WarningLimit = data.WarningLimit.GetValueOrDefault(),
                ErrorTimeSpan = data.ErrorTimeSpan.GetValueOrDefault(),
                WarningTimeSpan = data.WarningTimeSpan.GetValueOrDefault()
            };
            return limit!;
        }
    }
}
