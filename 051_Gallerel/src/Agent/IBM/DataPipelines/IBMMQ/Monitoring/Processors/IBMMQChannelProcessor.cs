/*
 * Converts IBM MQ channel monitoring messages into Resource entries and keeps Resources holding
 * the latest state of each channel. ProcessAsync sends each message down one path: a completion
 * marker sets InitialProsessingComplete, a delete flag removes the matching entry, and any other
 * message is built by GetResource and stored by AddOrUpdate. A private dictionary keyed by name,
 * queue manager and category mirrors Resources, so that later updates and deletions can find the
 * stored instance. An exception from any message is logged and only that message is skipped, so
 * later messages are still processed.
 */
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Models;
using Gallerel.Agent.IBM.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Processors;

/// <summary>
/// Processor for IBM MQ Channel resources.
/// </summary>
public class IBMMQChannelProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    public SourceType HandledType { get; } = SourceType.Channel;
    /// <summary>
    /// Becomes true on the first message flagged InitialCollectionComplete; nothing in this class
    /// sets it back to false.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; } = false;
    public ResourceCollection Resources { get; } = new ResourceCollection();

    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<IBMMQChannelProcessor> _logger;
    /// <summary>
    /// Maps each key to the instance currently held in Resources; every add, replace and remove
    /// updates both together so they stay in step.
    /// </summary>
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = new();

    public IBMMQChannelProcessor(CategoryTypeService categoryTypes, ILogger<IBMMQChannelProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    /// <summary>
    /// Runs synchronously; every path returns an already completed task, including when an
    /// exception was caught.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            if (message.IBMMQMonitoringType is { } ibmMessage)
            {
                // Checked before Delete, so a message carrying both flags only marks completion
                // and changes no resource.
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

                // GetResource throws InvalidOperationException when ResourceType, Data or
                // QueueManagerName is missing; the catch below logs it and Resources is left
                // unchanged.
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
            // Uses null-conditional access because the failure may come from any missing part of
            // the message; absent values are logged as "unknown".
            var resourceName = message?.IBMMQMonitoringType?.Data?.Name ?? "unknown";
            var queueManager = message?.IBMMQMonitoringType?.QueueManagerName ?? "unknown";
            _logger.LogError(ex, "Error processing Channel resource '{ResourceName}' from Queue Manager '{QueueManager}' - skipping this resource and continuing.", resourceName, queueManager);
        }

        return Task.CompletedTask;
    }

    private void HandleResourceDeletion(MonitorUnionType message)
    {
        var ibmMessage = message.IBMMQMonitoringType;
        // An incomplete deletion is logged and ignored, and nothing is removed.
        if (ibmMessage == null || !ibmMessage.ResourceType.HasValue || ibmMessage.Data == null || ibmMessage.QueueManagerName == null)
        {
            _logger.LogWarning("Received deletion message with incomplete IBM MQ data");
            return;
        }

        // Builds the same key as AddOrUpdate (name, queue manager as Application, mapped
        // category), so a delete only matches an entry stored under the same category mapping.
        var categoryId = MapResourceTypeToCategory(ibmMessage.ResourceType.Value);
        var key = new ResourceKey(ibmMessage.Data.Name, ibmMessage.QueueManagerName, categoryId);

        // Deleting a channel that was never added, or was already removed, does nothing and logs
        // nothing.
        if (_resourceIndex.TryGetValue(key, out var existingResource))
        {
            Resources.Remove(existingResource);
            _resourceIndex.Remove(key);
            _logger.LogInformation("IBM MQ: Removed Channel '{ResourceName}' from Queue Manager '{QueueManager}'", ibmMessage.Data.Name, ibmMessage.QueueManagerName);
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

        var resourceType = ibmMessage.ResourceType.Value;
        // The status and log text reported in Data are the defaults; they are kept unless the
        // channel status below yields something other than OK.
        var statusCode = ibmMessage.Data.StatusCode;
        var logText = ibmMessage.Data.LogText ?? string.Empty;

        // Determine specific status for IBM MQ channels
        try
        {
            // ChannelStatus is a string: null, empty or non-numeric values such as "abc" all take
            // the else branch and mark the channel as Error.
            if (!string.IsNullOrEmpty(ibmMessage.Data.ChannelStatus) &&
                int.TryParse(ibmMessage.Data.ChannelStatus, out var channelStatus))
            {
                var (determinedStatusCode, determinedLogText) = DetermineChannelStatus(channelStatus);
                // For example "6" parses to 6, which gives (Error, "Stopped") and overrides the
                // reported values; a code that reaches the default case returns OK, and the
                // reported StatusCode and LogText stay as they were.
                if (determinedStatusCode != ResourceStatusCodeDto.OK)
                {
                    statusCode = determinedStatusCode;
                    logText = determinedLogText ?? string.Empty;
                }
            }
            else
            {
                // No status information available - channel may be inactive or blocked
                statusCode = ResourceStatusCodeDto.Error;
                logText = "No status available - channel may be inactive or not started";
            }
        }
        catch (Exception ex)
        {
            // On failure the resource is still built, with Error status and a fixed log text, so
            // the message is not dropped.
            _logger.LogError(ex, "Error determining channel status for '{ChannelName}' from Queue Manager '{Manager}'. Defaulting to ERROR status.", ibmMessage.Data.Name, ibmMessage.QueueManagerName);
            statusCode = ResourceStatusCodeDto.Error;
            logText = "Error evaluating channel status. Check diagnostic logs for details.";
        }

        var categoryId = MapResourceTypeToCategory(resourceType);

        // ErrorCode comes from the final status: 0 only for OK, and 1 for Error and Warning alike.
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
        // Application holds the queue manager name, which matches the key built in
        // HandleResourceDeletion.
        var key = new ResourceKey(resource.Name, resource.Application, resource.CategoryId);

        if (_resourceIndex.TryGetValue(key, out var existingResource))
        {
            // Replaces the entry that compares equal (==) to the indexed instance, so the
            // collection keeps one entry per key.
            Resources.AddOrReplace(resource, r => r == existingResource);
        }
        else
        {
            Resources.Add(resource);
        }

        // Runs on both branches so the index always points at the newest instance, which the next
        // update's predicate must match.
        _resourceIndex[key] = resource;
    }

    /// <summary>
    /// ResourceType values other than Channel and ClientConnection fall back to the Channel
    /// category.
    /// </summary>
    private int MapResourceTypeToCategory(ResourceType resourceType)
    {
        return resourceType switch
        {
            ResourceType.Channel => _categoryTypes.Channel.CategoryId,
            ResourceType.ClientConnection => _categoryTypes.ClientConnection.CategoryId,
            _ => _categoryTypes.Channel.CategoryId
        };
    }

    /// <summary>
    /// Determines channel status based on the numeric channel status code.
    /// </summary>
    private (ResourceStatusCodeDto statusCode, string? logText) DetermineChannelStatus(int channelStatus)
    {
        // Only the listed codes change the outcome: 0, 5, 6 and 8 give Error, 4 gives Warning, and
        // any other value gives OK with no log text.
        switch (channelStatus)
        {
            case 0: // Channel not in use
                return (ResourceStatusCodeDto.Error, "Inactive");

            case 6: // Channel stopped
                return (ResourceStatusCodeDto.Error, "Stopped");

            case 8: // Channel paused
                return (ResourceStatusCodeDto.Error, "Paused");

            case 5: // Channel retrying for connection
                return (ResourceStatusCodeDto.Error, "Retrying");

            case 4: // Channel stopping
                return (ResourceStatusCodeDto.Warning, "Stopping");

            // All other statuses are treated as normal operational states
            default:
                return (ResourceStatusCodeDto.OK, null); // Return OK with no log text for normal operation
        }
    }


}
