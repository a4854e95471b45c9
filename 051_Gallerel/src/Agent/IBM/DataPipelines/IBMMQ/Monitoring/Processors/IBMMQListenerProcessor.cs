/*
 * Converts IBM MQ listener monitoring messages into Resource entries and keeps one entry per
 * listener in Resources. ProcessAsync sends each message down one path: a completion marker sets
 * InitialProsessingComplete, a delete flag removes the indexed entry, and any other message is
 * built by GetResource and stored by AddOrUpdate. Every listener is given the single Listener
 * category. A dictionary keyed by name, queue manager and that category records which instance is
 * stored. Exceptions are logged and only the failing message is skipped.
 */
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Models;
using Gallerel.Agent.IBM.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Processors;

/// <summary>
/// Processor for IBM MQ Listener resources.
/// </summary>
public class IBMMQListenerProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    public SourceType HandledType { get; } = SourceType.Listener;
    public bool InitialProsessingComplete { get; private set; } = false;
    public ResourceCollection Resources { get; } = new ResourceCollection();

    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<IBMMQListenerProcessor> _logger;
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = new();

    public IBMMQListenerProcessor(CategoryTypeService categoryTypes, ILogger<IBMMQListenerProcessor> logger)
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

                // An incomplete message makes GetResource throw; the catch logs it and Resources
                // is left unchanged.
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
            // Uses null-conditional access because any part of the message may be missing here;
            // absent values are logged as "unknown".
            var resourceName = message?.IBMMQMonitoringType?.Data?.Name ?? "unknown";
            var queueManager = message?.IBMMQMonitoringType?.QueueManagerName ?? "unknown";
            _logger.LogError(ex, "Error processing Listener resource '{ResourceName}' from Queue Manager '{QueueManager}' - skipping this resource and continuing.", resourceName, queueManager);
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

        // Deletion uses the fixed Listener category regardless of ResourceType, which matches how
        // GetResource sets CategoryId, so the keys line up.
        var categoryId = _categoryTypes.Listener.CategoryId;
        var key = new ResourceKey(ibmMessage.Data.Name, ibmMessage.QueueManagerName, categoryId);

        // A delete for an unknown listener does nothing and logs nothing.
        if (_resourceIndex.TryGetValue(key, out var existingResource))
        {
            Resources.Remove(existingResource);
            _resourceIndex.Remove(key);
            _logger.LogInformation("IBM MQ: Removed Listener '{ResourceName}' from Queue Manager '{QueueManager}'", ibmMessage.Data.Name, ibmMessage.QueueManagerName);
        }
    }

    private Resource GetResource(MonitorUnionType message, CancellationToken token)
    {
        // Extract the actual data from the union
        var ibmMessage = message.IBMMQMonitoringType;
        if (!ibmMessage.ResourceType.HasValue || ibmMessage.Data == null || ibmMessage.QueueManagerName == null)
        {
            throw new InvalidOperationException("GetResource called with incomplete IBM MQ data");
        }

        // The reported status and log text are the defaults; only an explicit stopped flag
        // overrides them.
        var statusCode = ibmMessage.Data.StatusCode;
        var logText = ibmMessage.Data.LogText ?? string.Empty;

        // Determine specific status for IBM MQ listeners
        try
        {
            // ListenerIsRunning is nullable. Null keeps the reported values and true keeps them
            // too. Only false forces Error with the log text "Stopped".
            if (ibmMessage.Data.ListenerIsRunning.HasValue)
            {
                // Check if listener is stopped
                if (!ibmMessage.Data.ListenerIsRunning.Value)
                {
                    statusCode = ResourceStatusCodeDto.Error;
                    logText = "Stopped";
                }
                // Running listeners keep their reported status
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error determining listener status for '{ListenerName}' from Queue Manager '{Manager}'. Defaulting to ERROR status.", ibmMessage.Data.Name, ibmMessage.QueueManagerName);
            statusCode = ResourceStatusCodeDto.Error;
            logText = "Error evaluating listener status. Check diagnostic logs for details.";
        }

        var categoryId = _categoryTypes.Listener.CategoryId;

        // ErrorCode follows the final status: 0 for OK and 1 for any other status.
        var resource = new Resource
        {
            Application = ibmMessage.QueueManagerName!,
            ApplicationDescription = $"IBM MQ Queue Manager: {ibmMessage.QueueManagerName}",
            CategoryId = categoryId,
            Name = ibmMessage.Data.Name,
            Description = ibmMessage.Data.Description ?? string.Empty,
            StatusCode = statusCode,
            LogText = logText,
            ErrorCode = statusCode == ResourceStatusCodeDto.OK ? 0 : 1
        };

        return resource;
    }

    private void AddOrUpdate(Resource resource)
    {
        var key = new ResourceKey(resource.Name, resource.Application, resource.CategoryId);

        if (_resourceIndex.TryGetValue(key, out var existingResource))
        {
            // Replaces the entry equal (==) to the indexed instance, which keeps one entry per
            // key.
            Resources.AddOrReplace(resource, r => r == existingResource);
        }
        else
        {
            Resources.Add(resource);
        }

        // Runs on both branches so the index holds the newest instance, which the next replace or
        // delete must find.
        _resourceIndex[key] = resource;
    }
}
