/*
 * Turns Azure Storage Queue monitoring data into Resource status entries kept in this processor's
 * Resources collection. ProcessAsync reads the message's storage payload and either marks the
 * initial collection complete, removes the listed queues' entries, or evaluates each queue with
 * EvaluateQueue and stores it through AddOrUpdate. EvaluateQueue first checks the queue depth
 * against message-count limits, then checks the age of the first message against time spans, and
 * the time check can override the result of the count check. Entries are keyed by queue name plus
 * the subscription/resource-group/account path.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Models;
using Gallerel.Agent.Azure.Settings.Enums;
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.Storage.Monitoring.Processors;

/// <summary>
/// Monitoring processor responsible for storing, evaluating and tracking Azure Storage Queue monitoring results.
/// </summary>
public class QueueMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
  private readonly ICategoryTypeService _categoryTypes;
  private readonly ILogger<QueueMonitorDataProcessor> _logger;
  /// <summary>
  /// Set to true when a message reports that the initial collection is complete, and never reset
  /// here.
  /// </summary>
  public bool InitialProsessingComplete { get; private set; }

  public SourceType HandledType => SourceType.MonitoringStorageQueue;
  public ResourceCollection Resources { get; } = new();

  public QueueMonitorDataProcessor(ICategoryTypeService categoryTypes, ILogger<QueueMonitorDataProcessor> logger)
  {
    _categoryTypes = categoryTypes;
    _logger = logger;
  }

  /// <summary>
  /// Processes storage queue monitoring data and evaluates queue depth, warning/error message counts and time thresholds.
  /// </summary>
  public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
  {
    // Errors are logged and swallowed. A queue that throws stops the rest of the batch, but
    // earlier queues stay stored.
    try
    {
      if (message.StorageMonitoringType is null)
      {
        _logger.LogWarning("Received message with null StorageMonitoringType");
        return Task.CompletedTask;
      }

      var data = message.StorageMonitoringType;

      // Check if initial collection is complete
      if (data.InitialCollectionComplete)
      {
        // Completion takes priority over Delete when a message sets both flags.
        InitialProsessingComplete = true;
        return Task.CompletedTask;
      }

      // Handle deletions
      if (data.Delete)
      {
        HandleResourceDeletion(message.StorageMonitoringType);
        return Task.CompletedTask;
      }

      foreach (var queue in data.Queues)
      {
        var resource = EvaluateQueue(queue);

        AddOrUpdate(resource);
      }
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "Error processing storage queue data - skipping and continuing.");
    }

    return Task.CompletedTask;
  }

  private Resource EvaluateQueue(QueueMonitoringData queueData)
  {
    // HandleResourceDeletion uses the same category 6, and removal requires the two to match.
    var categoryId = 6;

    // The name is always QueueName, with no display-name fallback, and the description is built
    // from the account name.
    var resource = new Resource
    {
      Name = queueData.QueueName,
      Description = $"Queue in storage account {queueData.StorageAccountName}",
      CategoryId = categoryId,
      Application = $"{queueData.SubscriptionDisplayName}/{queueData.ResourceGroupName}/{queueData.StorageAccountName}",
      ApplicationDescription = "Azure Storage Monitoring",
      StatusCode = ResourceStatusCodeDto.Ok,
      LogText = string.Empty,
      ErrorCode = default
    };

    // A specifically configured queue that was not found gives Failure and skips every threshold
    // check.
    if (queueData.IsSpecificQueueNotFound)
    {
      resource.StatusCode = ResourceStatusCodeDto.Failure;
      resource.LogText = "This specifically monitored Storage Queue was not found in the list of Storage Queues to monitor";
      return resource;
    }

    var messageCount = queueData.MessageCount;
    var errorLimit = queueData.ErrorLimit;
    var warningLimit = queueData.WarningLimit;

    // A limit of -1 or lower turns that check off. Example: with an error limit of 100 and a
    // warning limit of 50, 150 messages set Warning, 75 set INFO, and 50 stay Ok because the
    // comparison is strict.
    if (errorLimit > -1 && messageCount > errorLimit)
    {
      resource.StatusCode = ResourceStatusCodeDto.Warning;
      resource.LogText = $"Too many messages detected. The Queue depth is above the error threshold of '{errorLimit}' messages";
    }
    else if (warningLimit > -1 && messageCount > warningLimit)
    {
      resource.StatusCode = ResourceStatusCodeDto.INFO;
      resource.LogText = $"Too many messages detected. The Queue depth is above the warning threshold of '{warningLimit}' messages";
    }

    // Without an insertion time, for example on an empty queue, only the count result stands.
    if (queueData.FirstMessageInsertionTime.HasValue)
    {
      var timeScanModifiedSpan = DateTimeOffset.UtcNow - queueData.FirstMessageInsertionTime.Value;
      var errorThreshold = queueData.ErrorTimeSpan;
      var warningThreshold = queueData.WarningTimeSpan;

      if (errorThreshold >= TimeSpan.Zero && errorThreshold < timeScanModifiedSpan)
      {
        // This overrides the count result and its log text. Example: a count INFO together with a
        // first message older than the error span ends as Warning with the age message.
        resource.StatusCode = ResourceStatusCodeDto.Warning;
        resource.LogText = $"First message on the Queue is older than the error threshold of '{errorThreshold}'";
      }
      else if (warningThreshold >= TimeSpan.Zero && warningThreshold < timeScanModifiedSpan && resource.StatusCode != ResourceStatusCodeDto.Warning)
      {
        // This is skipped when the count check already set Warning. It can replace a count-based
        // INFO message with the age message.
        resource.StatusCode = ResourceStatusCodeDto.INFO;
        resource.LogText = $"First message on the Queue is older than the warning threshold of '{warningThreshold}'";
      }
    }

    return resource;
  }

  /// <summary>
  /// Replaces any entry with the same name and application path, otherwise adds one. Category is
  /// not part of this key.
  /// </summary>
  private void AddOrUpdate(Resource resource) => Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);

  private void HandleResourceDeletion(StorageMonitoringUnionType data)
  {
    foreach (var item in data.Queues)
    {
      // Uses the same name and application string as EvaluateQueue, so the removal predicate can
      // match.
      var name = item.QueueName;
      var application = $"{item.SubscriptionDisplayName}/{item.ResourceGroupName}/{item.StorageAccountName}";

      // Hardcoded to AzureQueueMessage for this processor
      RemoveResource(name, application, 6);
    }
  }

  private void RemoveResource(string name, string application, int categoryId)
  {
    var removed = Resources.RemoveAll(r =>
      r.Name == name &&
      r.Application == application &&
      r.CategoryId == categoryId);

    // A queue that was never stored, or was already removed, only logs a warning.
    if (removed == 0)
    {
      _logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion",
        name, application, categoryId);
    }
    else
    {
      _logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
    }
  }
}
