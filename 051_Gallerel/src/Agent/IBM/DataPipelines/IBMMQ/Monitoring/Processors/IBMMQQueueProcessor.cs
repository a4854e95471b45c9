using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Models;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Agent.IBM.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Processors;

/// <summary>
/// Processor for IBM MQ Queue resources.
/// 
/// This processor converts IBM MQ monitoring messages for Queue resources into Gallerel Resource objects.
/// It handles queue status evaluation, age calculation, and category mapping.
/// </summary>
public class IBMMQQueueProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<IBMMQQueueProcessor> _logger;
    private readonly CategoryTypeService _categoryTypes;
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = new();

    public SourceType HandledType => SourceType.Queue;

    public bool InitialProsessingComplete { get; private set; } = false;

    public ResourceCollection Resources { get; } = new ResourceCollection();

    public IBMMQQueueProcessor(CategoryTypeService categoryTypes, ILogger<IBMMQQueueProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    /// <summary>
    /// Wrap per-message processing so one broken resource can't kill the whole stream.
    /// </summary>
    public async System.Threading.Tasks.Task ProcessAsync(MonitorUnionType message, System.Threading.CancellationToken token)
    {
      try
      {
        // Extract IBMMQ monitoring data from the union type
        var ibmMQData = message.IBMMQMonitoringType;

        if (ibmMQData == null)
        {
          _logger.LogWarning("Received message with null IBMMQMonitoringType");
          return;
        }

        // Handle initialization complete message
        if (ibmMQData.InitialCollectionComplete)
        {
          InitialProsessingComplete = true;
          return;
        }

        if (ibmMQData.Delete) 
        {
          // Handle resource deletion
          HandleResourceDeletion(message);
          return;
        }

        var resource = GetResource(message, token);
        AddOrUpdate(resource);
      }
      catch (Exception ex)
      {
        // Log the error and continue processing other resources
        var resourceName = message?.IBMMQMonitoringType?.Data?.Name ?? "unknown";
        var queueManager = message?.IBMMQMonitoringType?.QueueManagerName ?? "unknown";
        
        _logger.LogError(ex, 
            "Error processing Queue resource '{ResourceName}' from Queue Manager '{QueueManager}' - skipping this resource and continuing.", 
            resourceName, queueManager);
        
        // Continue processing other resources - don't rethrow
      }
    }

    /// <summary>
    /// Handle resource deletion (when inspection returns false or IBM MQ object is deleted).
    /// </summary>
    private void HandleResourceDeletion(MonitorUnionType message)
    {
        var ibmMQData = message.IBMMQMonitoringType;
        if (ibmMQData is null || !ibmMQData.ResourceType.HasValue || ibmMQData.Data is null || ibmMQData.QueueManagerName is null)
        {
            _logger.LogWarning("Received deletion message with incomplete IBM MQ data");
            return;
        }

        var categoryId = MapResourceTypeToCategory(ibmMQData.ResourceType.Value);
        var key = new ResourceKey(ibmMQData.Data.Name, ibmMQData.QueueManagerName, categoryId);

        if (_resourceIndex.TryGetValue(key, out var existingResource))
        {
            Resources.Remove(existingResource);
            _resourceIndex.Remove(key);
            
            _logger.LogInformation("IBM MQ: Removed Queue '{ResourceName}' from Queue Manager '{QueueManager}'",
                ibmMQData.Data.Name, ibmMQData.QueueManagerName);
        }
    }

    /// <summary>
    /// Convert IBM MQ monitoring data to a Gallerel Resource.
    /// </summary>
    private Resource GetResource(MonitorUnionType message, System.Threading.CancellationToken token)
    {
        var ibmMQData = message.IBMMQMonitoringType;
        if (!ibmMQData.ResourceType.HasValue || ibmMQData.Data is null || ibmMQData.QueueManagerName is null)
        {
            throw new InvalidOperationException("GetResource called with incomplete IBM MQ data");
        }

        // Determine resource type - check if this is a regular queue or alias queue
        var resourceType = ibmMQData.ResourceType.Value;
        
        // Determine status code and log text
        var statusCode = ibmMQData.Data.StatusCode;
        var logText = ibmMQData.Data.LogText ?? string.Empty;
        
        // Check if alias queue status needs validation against allQueueNames/allTopicNames
        // This must be done here because we have access to the complete name lists
        if (ibmMQData.RawQueueData != null && ibmMQData.QueueManagerConfig != null)
        {
            try
            {
                // Use raw queue data for type checking
                resourceType = DetermineQueueType(ibmMQData.RawQueueData.QueueType);
                
                if (resourceType == ResourceType.AliasQueue)
                {
                    // Alias queue - re-evaluate status with allQueueNames and allTopicNames
                    var (aliasStatus, aliasLogText) = DetermineAliasQueueStatus(
                        ibmMQData.RawQueueData,
                        ibmMQData.AllQueueNames ?? new List<string>(),
                        ibmMQData.AllTopicNames ?? new List<string>());
                    if (aliasStatus != ResourceStatusCodeDto.OK && statusCode != ResourceStatusCodeDto.ERROR)
                    {
                        statusCode = aliasStatus;
                        logText = aliasLogText ?? string.Empty;
                    }
                }
                else
                {
                    // Regular queue (local, remote, cluster, model) - re-evaluate status with queue manager config
                    var (queueStatus, queueLogText) = DetermineQueueStatus(
                        ibmMQData.RawQueueData,
                        ibmMQData.QueueManagerConfig,
                        null);  // Specific queue thresholds are resolved from QueueManagerConfig.SpecificQueues
                    statusCode = queueStatus;
                    logText = queueLogText ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, 
                    "Error determining queue status for '{QueueName}' from Queue Manager '{Manager}'. Defaulting to ERROR status.",
                    ibmMQData.RawQueueData?.Name ?? "unknown", ibmMQData.QueueManagerName ?? "unknown");
                statusCode = ResourceStatusCodeDto.ERROR;
                logText = "Error evaluating queue status. Check diagnostic logs for details.";
            }
        }

        // Map resource type to CategoryId
        var categoryId = MapResourceTypeToCategory(resourceType);

        // Create resource
        var resource = new Resource
        {
            Application = ibmMQData.QueueManagerName,
            ApplicationDescription = $"IBM MQ Queue Manager: {ibmMQData.QueueManagerName}",
            CategoryId = categoryId,
            Name = ibmMQData.Data.Name,
            Description = ibmMQData.Data.Description ?? string.Empty,
            StatusCode = statusCode,
            LogText = logText,
            ErrorCode = (uint)statusCode == 0 ? 0 : 1
        };
        
        return resource;
    }

    /// <summary>
    /// Add or update a resource in the collection and index.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        var key = new ResourceKey(resource.Name, resource.Application, resource.CategoryId);
        
        if (_resourceIndex.TryGetValue(key, out var existingResource))
        {
            // Replace existing resource in collection
            Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));
        }
        else
        {
            // Add new resource to collection
            Resources.Add(resource);
        }
        
        // Update index
        _resourceIndex[key] = resource;
    }

    /// <summary>
    /// Map IBM MQ resource type to CategoryId using CategoryTypeService.
    /// </summary>
    private int MapResourceTypeToCategory(ResourceType resourceType)
    {
        var categoryId = resourceType switch
        {
            ResourceType.LocalQueue => _categoryTypes.LocalQueue.CategoryId,
            ResourceType.AliasQueue => _categoryTypes.AliasQueue.CategoryId,
            ResourceType.RemoteQueue => _categoryTypes.RemoteQueue.CategoryId,
            ResourceType.ClusterQueue => _categoryTypes.ClusterQueue.CategoryId,
            ResourceType.ModelQueue => _categoryTypes.ModelQueue.CategoryId,
            _ => _categoryTypes.LocalQueue.CategoryId // Default fallback
        };
        
        return categoryId;
    }

    /// <summary>
    /// Determine IBM MQ Queue Type based on IBM MQ queue type value.
    /// 
    /// MQQT_LOCAL = 1
    /// MQQT_MODEL = 2
    /// MQQT_ALIAS = 3
    /// MQQT_REMOTE = 6
    /// MQQT_CLUSTER = 7
    /// </summary>
    private ResourceType DetermineQueueType(int mqQueueType)
    {
        return mqQueueType switch
        {
            1 => ResourceType.LocalQueue,        // MQQT_LOCAL
            2 => ResourceType.ModelQueue,        // MQQT_MODEL
            3 => ResourceType.AliasQueue,        // MQQT_ALIAS
            6 => ResourceType.RemoteQueue,       // MQQT_REMOTE
            7 => ResourceType.ClusterQueue,      // MQQT_CLUSTER
            _ => ResourceType.LocalQueue         // Default fallback
        };
    }

    // =========================================================================
    // Threshold Resolution and Evaluation (Queue → QueueManager hierarchy)
    // =========================================================================

    /// <summary>
    /// Resolves effective thresholds for a queue: a matching specific queue, otherwise the queue manager configuration.
    /// </summary>
    public static QuotaTimeLimit ResolveThresholds(QueueManager config, string queueName)
    {
        var specificQueue = config.SpecificQueues?.FirstOrDefault(
            sq => string.Equals(sq.Name, queueName, StringComparison.OrdinalIgnoreCase));
        var result = specificQueue ?? config as QuotaTimeLimit;
        return result!;
    }

    /// <summary>
    /// Evaluate message age against warning and error thresholds.
    /// </summary>
    public static ResourceStatusCodeDto DetermineMessageAgeStatus(TimeSpan messageAge, TimeLimit thresholds)
    {
        if (messageAge > thresholds.ErrorTimeSpan)
            return ResourceStatusCodeDto.ERROR;

        if (messageAge > thresholds.WarningTimeSpan)
            return ResourceStatusCodeDto.WARNING;

        return ResourceStatusCodeDto.OK;
    }

    /// <summary>
    /// Determine Gallerel status code based on IBM MQ queue status and configured thresholds.
    /// Handles both age-based and depth-based threshold evaluation.
    /// </summary>
    /// 
    /// <param name="queue">QueueInfo derived from IBM MQ.</param>
    /// <param name="config">The configuration for the Queue Manager.</param>
    /// <param name="specificQueue">Optional specific queue configuration override.</param>
    /// 
    /// <returns>
    /// Returns a tuple containing the resource status code and any associated status messages.
    /// </returns>
    /// 
    public static (ResourceStatusCodeDto StatusCode, string? LogText) DetermineQueueStatus(QueueInfo queue, QueueManager config, SpecificQueue? specificQueue)
    {
        // Local queue inhibited → WARNING
        if (queue.QueueType == 1 && queue.GetInhibited && queue.PutInhibited)
        {
            return (ResourceStatusCodeDto.WARNING, "Inhibited - The queue is not operational");
        }

        // Resolve thresholds: per-queue → config
        var thresholds = specificQueue ?? ResolveThresholds(config, queue.Name);
        
        var warningTimeSpan = thresholds.WarningTimeSpan;
        var errorTimeSpan = thresholds.ErrorTimeSpan;
        var evaluationType = thresholds.EvaluationType;
        var warningLimit = thresholds.WarningLimit;
        var errorLimit = thresholds.ErrorLimit;
        var warningQuota = thresholds.WarningQuota;
        var errorQuota = thresholds.ErrorQuota;
        
        // Collect all status reasons
        var statusReasons = new List<string>();

        // Evaluate based on message age
        if (queue.OldestMessageTime.HasValue)
        {
            var messageAge = DateTime.UtcNow - queue.OldestMessageTime.Value;
            var ageStatus = DetermineMessageAgeStatus(messageAge, thresholds);
            
            if (ageStatus == ResourceStatusCodeDto.ERROR)
            {
                statusReasons.Add($"Oldest message age ({messageAge:dd\\.hh\\:mm\\:ss}) exceeds error threshold ({errorTimeSpan:dd\\.hh\\:mm\\:ss})");
                return (ResourceStatusCodeDto.ERROR, string.Join("; ", statusReasons));
            }
            if (ageStatus == ResourceStatusCodeDto.WARNING)
            {
                statusReasons.Add($"Oldest message age ({messageAge:dd\\.hh\\:mm\\:ss}) exceeds warning threshold ({warningTimeSpan:dd\\.hh\\:mm\\:ss})");
            }
        }

        // Evaluate based on message count/depth
        if (evaluationType != EvaluationType.None)
        {
            var currentDepth = queue.CurrentDepth;
            var maxDepth = queue.MaxDepth;
            var depthRatio = maxDepth > 0 ? (currentDepth * 100.0 / maxDepth) : 0;

            switch (evaluationType)
            {
                case EvaluationType.Fixed:
                    if (errorLimit >= 0 && currentDepth > errorLimit)
                    {
                        statusReasons.Add($"Queue depth ({currentDepth}) exceeds error limit ({errorLimit})");
                        return (ResourceStatusCodeDto.ERROR, string.Join("; ", statusReasons));
                    }
                    if (warningLimit >= 0 && currentDepth > warningLimit)
                    {
                        statusReasons.Add($"Queue depth ({currentDepth}) exceeds warning limit ({warningLimit})");
                    }
                    break;

                case EvaluationType.Percent:
                    if (errorQuota > 0 && depthRatio >= errorQuota)
                    {
                        statusReasons.Add($"Queue depth ({depthRatio:F1}%) exceeds error quota ({errorQuota}%)");
                        return (ResourceStatusCodeDto.ERROR, string.Join("; ", statusReasons));
                    }
                    if (warningQuota > 0 && depthRatio >= warningQuota)
                    {
                        statusReasons.Add($"Queue depth ({depthRatio:F1}%) exceeds warning quota ({warningQuota}%)");
                    }
                    break;

                case EvaluationType.ComesFirst:
                    // Either limit or quota breach triggers alert
                    if ((errorLimit >= 0 && currentDepth > errorLimit) || (errorQuota > 0 && depthRatio >= errorQuota))
                    {
                        statusReasons.Add($"Queue depth ({currentDepth}, {depthRatio:F1}%) exceeds thresholds");
                        return (ResourceStatusCodeDto.ERROR, string.Join("; ", statusReasons));
                    }
                    if ((warningLimit >= 0 && currentDepth > warningLimit) || (warningQuota > 0 && depthRatio >= warningQuota))
                    {
                        statusReasons.Add($"Queue depth ({currentDepth}, {depthRatio:F1}%) approaching limits");
                    }
                    break;
            }
        }

        // Return status with all collected reasons
        if (statusReasons.Any())
        {
            return (ResourceStatusCodeDto.WARNING, string.Join("; ", statusReasons));
        }

        return (ResourceStatusCodeDto.OK, null);
    }

    /// <summary>
    /// Validates Alias queue status by checking if the base queue or topic exists.
    /// </summary>
    /// 
    /// <param name="aliasQueue">
    /// QueueInfo derived from IBM MQ.
    /// </param>
    /// 
    /// <param name="allQueueNames">
    /// All queue names from the queue manager.
    /// </param>
    /// 
    /// <param name="allTopicNames">
    /// All topic names from the queue manager.
    /// </param>
    /// 
    /// <returns> 
    /// Returns a tuple containing the resource status code and any associated status messages.
    /// </returns>
    /// 
    private (ResourceStatusCodeDto StatusCode, string? LogText) DetermineAliasQueueStatus(QueueInfo aliasQueue, List<string> allQueueNames, List<string> allTopicNames)
    {
        // First check if the alias queue itself is inhibited
        if (aliasQueue.GetInhibited && aliasQueue.PutInhibited)
        {
            return (ResourceStatusCodeDto.WARNING, "Inhibited - The Alias queue is not operational");
        }

        // Check if the base queue/topic is defined
        if (string.IsNullOrWhiteSpace(aliasQueue.BaseQueueName))
        {
            // The alias attribute is "" → WARNING "Missing base object of queue type" or "Missing base object of topic type"
            if (!aliasQueue.BaseQueueType.HasValue || aliasQueue.BaseQueueType.Value == 1)
            {
                return (ResourceStatusCodeDto.WARNING, "Missing base object of queue type");
            }
            else
            {
                return (ResourceStatusCodeDto.WARNING, "Missing base object of topic type");
            }
        }

        // Trim and validate the base queue name
        var baseQueueName = aliasQueue.BaseQueueName.Trim();
        var baseQueueExists = false;
        var baseTopicExists = false;

        // Check if base queue exists (MQ returns names padded to 48 chars, so trim both sides)
        if (!aliasQueue.BaseQueueType.HasValue || aliasQueue.BaseQueueType.Value == 1)
        {
            var trimmedQueueNames = new HashSet<string>(allQueueNames.Select(q => q.Trim()), StringComparer.OrdinalIgnoreCase);
            baseQueueExists = trimmedQueueNames.Contains(baseQueueName);
            if (!baseQueueExists)
            {
                return (ResourceStatusCodeDto.ERROR, $"An invalid configuration has been detected, or there is an access rights issue. The base queue '{baseQueueName}' no longer exists or cannot be accessed");
            }
        }
        else if (aliasQueue.BaseQueueType.Value == 2)
        {
            // Check if base topic exists
            var trimmedTopicNames = new HashSet<string>(allTopicNames.Select(t => t.Trim()), StringComparer.OrdinalIgnoreCase);
            baseTopicExists = trimmedTopicNames.Contains(baseQueueName);
            if (!baseTopicExists)
            {
                return (ResourceStatusCodeDto.ERROR, $"An invalid configuration has been detected, or there is an access rights issue. The base topic '{baseQueueName}' no longer exists or cannot be accessed");
            }
        }

        // Base object exists, alias is valid
        return (ResourceStatusCodeDto.OK, null);
    }
}
