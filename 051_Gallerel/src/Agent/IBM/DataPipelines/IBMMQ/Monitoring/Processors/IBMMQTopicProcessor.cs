using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Models;
using Gallerel.Agent.IBM.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Processors;

/// <summary>
/// Processor for IBM MQ Topic resources.
/// 
/// This processor converts IBM MQ monitoring messages for Topic resources into Gallerel Resource objects.
/// It handles topic status evaluation including put-inhibited and subscriber count checks.
/// </summary>
public class IBMMQTopicProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<IBMMQTopicProcessor> _logger;
    private readonly CategoryTypeService _categoryTypes;
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = new();

    public SourceType HandledType => SourceType.Topic;

    public bool InitialProsessingComplete { get; private set; } = false;

    public ResourceCollection Resources { get; } = new ResourceCollection();

    public IBMMQTopicProcessor(CategoryTypeService categoryTypes, ILogger<IBMMQTopicProcessor> logger)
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
            "Error processing Topic resource '{ResourceName}' from Queue Manager '{QueueManager}' - skipping this resource and continuing.", 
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

        var categoryId = _categoryTypes.Topic.CategoryId;
        var key = new ResourceKey(ibmMQData.Data.Name, ibmMQData.QueueManagerName, categoryId);

        if (_resourceIndex.TryGetValue(key, out var existingResource))
        {
            Resources.Remove(existingResource);
            _resourceIndex.Remove(key);
            
            _logger.LogInformation("IBM MQ: Removed Topic '{ResourceName}' from Queue Manager '{QueueManager}'",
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

        // Determine status code and log text
        var statusCode = ibmMQData.Data.StatusCode;
        var logText = ibmMQData.Data.LogText ?? string.Empty;

        // TOPIC: Apply status determination logic with error handling
        try
        {
            var (topicStatus, topicLogText) = DetermineTopicStatus(ibmMQData.Data);
            if (topicStatus != ResourceStatusCodeDto.OK && statusCode != ResourceStatusCodeDto.ERROR)
            {
                statusCode = topicStatus;
                logText = topicLogText ?? string.Empty;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, 
                "Error determining topic status for '{TopicName}' from Queue Manager '{Manager}'. Defaulting to ERROR status.",
                ibmMQData.Data.Name, ibmMQData.QueueManagerName);
            statusCode = ResourceStatusCodeDto.ERROR;
            logText = "Error evaluating topic status. Check diagnostic logs for details.";
        }

        // Map resource type to CategoryId
        var categoryId = _categoryTypes.Topic.CategoryId;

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
    /// Validates Topic status.
    /// </summary>
    private (ResourceStatusCodeDto StatusCode, string? LogText) DetermineTopicStatus(ResourceData topicData)
    {
        var statusReasons = new List<string>();

        // Check put inhibited status
        if (topicData.PutInhibited.HasValue)
        {
            if (topicData.PutInhibited.Value)
            {
                statusReasons.Add("Put is inhibited, the topic is not operational");
            }
        }

        // Check subscriber count
        if (topicData.SubscriberCount.HasValue)
        {
            if (topicData.SubscriberCount.Value == 0)
            {
                statusReasons.Add("Configuration error, there are no subscriptions, the topic is not operational");
            }
        }

        // Determine final status
        if (statusReasons.Any())
        {
            return (ResourceStatusCodeDto.WARNING, string.Join(". ", statusReasons));
        }

        return (ResourceStatusCodeDto.OK, null);
    }
}
