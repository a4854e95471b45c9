namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring;

using Models;

using Microsoft.Extensions.Logging;


using Services;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.Services;

/// <summary>
/// Processes MSMQ queue monitoring messages and converts them to Gallerel Resources.
/// </summary>
public class MsmqQueueProcessor(CategoryTypeService categoryTypes, MsmqQueueEvaluationHelper evaluationHelper, ILogger<MsmqQueueProcessor> logger) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Rendered text when the oldest message exceeds the MSMQ age threshold.
    /// </summary>
	private const string TimeText = "{0} the 1st message on the queue is older than the threshold of {1}";

    /// <summary>
    /// Rendered text when the visible queue depth exceeds the MSMQ message count threshold.
    /// </summary>
	private const string DeepText = "{0} the queue depth is above the threshold value of {1} messages";

    /// <summary>
    /// Suffix added when a queue size threshold appears lower than the queue or journal quota.
    /// </summary>
	private const string PercentText = " Quota exceeded, the allocated size is above the configured {0} threshold.";
    /// <inheritdoc />
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// The source type this processor handles.
    /// </summary>
    public virtual SourceType HandledType => SourceType.MonitoringMsmqPrivateQueue;

    /// <summary>
    /// Gets or sets a value indicating whether the initial monitoring collection has completed.
    /// </summary>
    public bool InitialProsessingComplete { get; set; }

    /// <inheritdoc />
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Handle the initial collection message
        if (message.MonitoringMsmqQueueType is { InitialCollectionComplete: false })
        {
            // Deletion is checked before the error context, so a deleted queue is only removed and
            // never re-added as an UNAVAILABLE resource.
            if (message.MonitoringMsmqQueueType.Delete)
            {
                this.HandleResourceDeletion(message.MonitoringMsmqQueueType);
            }
            else if (message.MonitoringMsmqQueueType.ErrorContext is not null)
            {
                // This replaces any existing resource with the same server, name and category, so
                // an earlier evaluated status is overwritten by UNAVAILABLE.
                var errorResource = this.GetErrorResource(message.MonitoringMsmqQueueType);
                this.AddOrUpdate(errorResource);

                logger.LogDebug(
                    "MSMQ Queue: Processed '{QueueName}' on '{ComputerName}' as UNAVAILABLE: '{ErrorContext}'",
                    message.MonitoringMsmqQueueType.QueueName,
                    message.MonitoringMsmqQueueType.ComputerName,
                    message.MonitoringMsmqQueueType.ErrorContext);
            }
            else
            {
                // Only reached when there is no error context, so thresholds are evaluated only on
                // readable queue data.
                var resource = this.GetQueueResource(message.MonitoringMsmqQueueType);
                this.AddOrUpdate(resource);

                logger.LogDebug(
                    "MSMQ Queue: Processed '{QueueName}' on '{ComputerName}' with status {StatusCode}: '{LogText}'",
                    message.MonitoringMsmqQueueType.QueueName,
                    message.MonitoringMsmqQueueType.ComputerName,
                    resource.StatusCode,
                    resource.LogText);
            }
        }
        else if (message.MonitoringMsmqQueueType is not null)
        {
            // Set the flag to indicate the initial lookup has completed.
            this.InitialProsessingComplete = true;
        }
        else
        {
            // Only a message with no queue payload reaches here, and nothing changes. Messages
            // with InitialCollectionComplete set never touch Resources; they only raise the flag.
            logger.LogWarning("Received MSMQ queue message with null MonitoringMsmqQueueType");
        }

        // All work is synchronous, so a completed task is returned.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles resource deletion requests from the web portal.
    /// </summary>
    /// <param name="data">The queue monitoring data to delete.</param>
    private void HandleResourceDeletion(MsmqQueueMonitoringUnionType data)
    {
        // The category comes from the same mapping AddOrUpdate uses, so the match key lines up.
        // Unknown queue types fall back to the private category in both places.
        var categoryId = this.GetCategoryId(data.QueueType);
        var removedCount = this.Resources.RemoveAll(r =>
            r.Application == data.ComputerName &&
            r.Name == data.QueueName &&
            r.CategoryId == categoryId);

        // Zero matches is only logged, so a repeated or early deletion request leaves the
        // collection unchanged.
        if (removedCount == 0)
        {
            logger.LogWarning(
                "MSMQ Queue: Deletion requested for '{ComputerName}/{QueueName}', but resource was not found",
                data.ComputerName,
                data.QueueName);
        }
        else
        {
            logger.LogDebug(
                "MSMQ Queue: Removed '{ComputerName}/{QueueName}' (resource no longer exists)",
                data.ComputerName,
                data.QueueName);
        }
    }

    /// <summary>
    /// Creates a performance resource from a monitored queue.
    /// </summary>
    /// <remarks>
    /// Threshold evaluation is delegated to MsmqQueueEvaluationHelper so this processor only
    /// chooses the category, identity, and descriptor values for the generated Resource.
    /// </remarks>
    private Resource GetQueueResource(MsmqQueueMonitoringUnionType data)
    {
        // The resource starts as OK with empty log text. EvaluateMessages then overwrites both.
        var resource = new Resource
        {
            Name = data.QueueName,
            Description = data.Description ?? data.Path,   // Visible in the UI
            CategoryId = this.GetCategoryId(data.QueueType),
            Application = data.ComputerName,   // Grouping in the UI
            ApplicationDescription = data.ComputerName,
            StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK,
            LogText = string.Empty,
            ErrorCode = 0,
        };

        // Derived processors may override the evaluation type and whether the queue size misconfiguration warning runs.
        (MsmqEvaluationType? evaluationType, bool isSystemTypeQueueProcessor) = this.GetEvaluationOptions(data);

        (resource.StatusCode, resource.LogText) = evaluationHelper.EvaluateMessages(data, TimeText, DeepText, PercentText, evaluationType, null);

        // This runs after evaluation so the warning builds on the evaluated status and text. The
        // flag is true in the base and public processors and false in the system processor.
        if (isSystemTypeQueueProcessor)
        {
            (resource.StatusCode, resource.LogText) = evaluationHelper.AppendQueueSizeMisconfigurationWarning(data, resource.StatusCode, resource.LogText);
        }

        return resource;
    }

    /// <summary>
    /// Gets queue-type-specific evaluation behavior.
    /// </summary>
    /// <param name="data">The normalized queue monitoring message.</param>
    /// <returns>An optional evaluation override and whether the configured queue size misconfiguration warning should run.</returns>
    protected virtual (MsmqEvaluationType? EvaluationType, bool IsSystemTypeQueueProcessor) GetEvaluationOptions(MsmqQueueMonitoringUnionType data) => (null, true);

    /// <summary>
    /// Creates an error resource when queue monitoring fails.
    /// </summary>
    private Resource GetErrorResource(MsmqQueueMonitoringUnionType data) => new()
    {
        Name = data.QueueName,
        Description = data.Description ?? string.Empty,
        CategoryId = this.GetCategoryId(data.QueueType),
        Application = data.ComputerName,
        ApplicationDescription = data.ComputerName,
        StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.UNAVAILABLE,
        LogText = data.ErrorContext,
        ErrorCode = 0,
    };

    /// <summary>
    /// Gets the appropriate category ID based on queue type.
    /// </summary>
    private int GetCategoryId(MsmqType queueType) => queueType switch
    {
        MsmqType.Private => categoryTypes.MsmqPrivateQueue.CategoryId,
        MsmqType.Public => categoryTypes.MsmqPublicQueue.CategoryId,
        MsmqType.System => categoryTypes.MsmqSystemQueue.CategoryId,
        _ => categoryTypes.MsmqPrivateQueue.CategoryId
    };

    /// <summary>
    /// Adds or updates a resource in the collection. Matches by Application (server), Name (queue), and CategoryId.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        // The match key is server, queue name and category. The same queue name on another server
        // or of another queue type stays a separate resource. HandleResourceDeletion uses the same
        // key.
        Resources.AddOrReplace(resource, r =>
            r.Application == resource.Application &&
            r.Name == resource.Name &&
            r.CategoryId == resource.CategoryId);
    }
}
