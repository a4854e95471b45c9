/*
 * Converts IBM MQ queue manager monitoring messages into Resource entries and keeps one entry per
 * queue manager in Resources. ProcessAsync routes each message: a completion marker sets
 * InitialProsessingComplete, a delete flag removes the indexed entry, and any other message is
 * built by GetResource and stored by AddOrUpdate. The reported status is passed through as is, and
 * every entry gets the QueueManager category. A dictionary keyed by name, queue manager and
 * category tracks the stored instance. A failing message is logged and skipped.
 */
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Models;
using Gallerel.Agent.IBM.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Processors;

/// <summary>
/// Processor for IBM MQ Queue Manager resources.
/// </summary>
public class IBMMQQueueManagerProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    public SourceType HandledType { get; } = SourceType.QueueManager;
    public bool InitialProsessingComplete { get; private set; } = false;
    public ResourceCollection Resources { get; } = new ResourceCollection();

    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<IBMMQQueueManagerProcessor> _logger;
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = new();

    public IBMMQQueueManagerProcessor(CategoryTypeService categoryTypes, ILogger<IBMMQQueueManagerProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            if (message.IBMMQMonitoringType is { } ibmMessage)
            {
                // Checked before Delete, so a message with both flags only records completion.
                if (ibmMessage.InitialCollectionComplete)
                {
                    InitialProsessingComplete = true;
                    return Task.CompletedTask;
                }

                if (ibmMessage.Delete)
                {
                    HandleResourceDeletion(message);
                    return Task.CompletedTask;
                }

                // An incomplete message makes GetResource throw; the catch logs it and no entry is
                // added or changed.
                var resource = GetResource(message, token);
                AddOrUpdate(resource);
            }
            else
            {
                _logger.LogWarning("Received message with null IBMMQMonitoringType");
            }
        }
        catch (Exception ex)
        {
            // Uses null-conditional access because any part of the message may be missing; absent
            // values are logged as "unknown".
            var resourceName = message?.IBMMQMonitoringType?.Data?.Name ?? "unknown";
            var queueManager = message?.IBMMQMonitoringType?.QueueManagerName ?? "unknown";
            _logger.LogError(ex, "Error processing QueueManager resource '{ResourceName}' from Queue Manager '{QueueManager}' - skipping this resource and continuing.", resourceName, queueManager);
        }

        return Task.CompletedTask;
    }

    private void HandleResourceDeletion(MonitorUnionType message)
    {
        var ibmMessage = message.IBMMQMonitoringType;
        if (ibmMessage == null || !ibmMessage.ResourceType.HasValue || ibmMessage.Data == null || ibmMessage.QueueManagerName == null)
        {
            _logger.LogWarning("Received deletion message with incomplete IBM MQ data");
            return;
        }

        // Uses the same fixed category as GetResource, so a delete key matches the key the entry
        // was stored under.
        var categoryId = _categoryTypes.QueueManager.CategoryId;
        var key = new ResourceKey(ibmMessage.Data.Name, ibmMessage.QueueManagerName, categoryId);

        // A delete for an unknown queue manager does nothing and logs nothing.
        if (_resourceIndex.TryGetValue(key, out var existingResource))
        {
            Resources.Remove(existingResource);
            _resourceIndex.Remove(key);
            _logger.LogInformation("IBM MQ: Removed QueueManager '{ResourceName}' from Queue Manager '{QueueManager}'", ibmMessage.Data.Name, ibmMessage.QueueManagerName);
        }
    }

    private Resource GetResource(MonitorUnionType message, CancellationToken token)
    {
        // Extract the actual data from the union
        var ibmMessage = message.IBMMQMonitoringType;
        // ResourceType is required here even though the category does not depend on it; if it is
        // missing, the method throws and the message is skipped.
        if (!ibmMessage.ResourceType.HasValue || ibmMessage.Data == null || ibmMessage.QueueManagerName == null)
        {
            throw new InvalidOperationException("GetResource called with incomplete IBM MQ data");
        }

        var categoryId = _categoryTypes.QueueManager.CategoryId;

        // Status and log text are copied from Data unchanged, and ErrorCode is 0 only when that
        // status is OK.
        var resource = new Resource
        {
            Application = ibmMessage.QueueManagerName!,
            ApplicationDescription = $"IBM MQ Queue Manager: {ibmMessage.QueueManagerName}",
            CategoryId = categoryId,
            Name = ibmMessage.Data.Name,
            Description = ibmMessage.Data.Description ?? string.Empty,
            StatusCode = ibmMessage.Data.StatusCode,
            LogText = ibmMessage.Data.LogText ?? string.Empty,
            ErrorCode = ibmMessage.Data.StatusCode == Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK ? 0 : 1
        };

        return resource;
    }

    private void AddOrUpdate(Resource resource)
    {
        var key = new ResourceKey(resource.Name, resource.Application, resource.CategoryId);

        // Replaces the entry equal (==) to the indexed instance, so repeated reports for the same
        // key update one entry instead of adding another.
        if (_resourceIndex.TryGetValue(key, out var existingResource))
        {
            Resources.AddOrReplace(resource, r => r == existingResource);
            _logger.LogDebug("Updated Queue Manager resource: Name='{Name}', Application='{Application}', Status={Status}", resource.Name, resource.Application, resource.StatusCode);
        }
        else
        {
            Resources.Add(resource);
            _logger.LogDebug("Added NEW Queue Manager resource: Name='{Name}', Application='{Application}', Status={Status}", resource.Name, resource.Application, resource.StatusCode);
        }

        // Runs on both branches so the index always refers to the newest instance for the next
        // replace or delete.
        _resourceIndex[key] = resource;
    }
}
