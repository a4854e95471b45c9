using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Models;
using Gallerel.Agent.IBM.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring;

/// <summary>
/// Process incoming monitoring data from IBM MQ and prepare data for sending to Gallerel Backend API.
/// </summary>
public class IBMMQMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    public SourceType HandledType => SourceType.MonitoringIBMMQ;

    /// <summary>
    /// Becomes true on the first message flagged InitialCollectionComplete and is never set back to
    /// false by this class.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; } = false;

    /// <summary>
    /// Resources and _resourceIndex must hold the same objects. Only AddOrUpdate and
    /// HandleResourceDeletion change them, and each does so in both places.
    /// </summary>
    public List<Resource> Resources { get; } = [];

    // Dictionary for O(1) lookup of resources by key.
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = [];

    private readonly ILogger<IBMMQMonitorDataProcessor> _logger;
    private readonly CategoryTypeService _categoryTypes;

    /// <summary>
    ///  Initializes a new instance of the <see cref="IBMMQMonitorDataProcessor"/> class.
    /// </summary>
    /// <param name="categoryTypes"></param>
    /// <param name="logger"></param>
    public IBMMQMonitorDataProcessor(
        CategoryTypeService categoryTypes,
        ILogger<IBMMQMonitorDataProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    /// <summary>
    /// Process incoming message from IBM MQ.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            // Messages without IBM MQ data are logged and skipped rather than thrown, so a stray
            // message type does not stop the pipeline.
            if (message.IBMMQMonitoringType is { } ibmmqMonitoringType)
            {
                // A completion marker carries no resource data, so it is checked before Delete and
                // before any resource is built from the message.
                if (ibmmqMonitoringType.InitialCollectionComplete)
                {
                    InitialProsessingComplete = true;
                }
                else if (ibmmqMonitoringType.Delete)
                {
                    HandleResourceDeletion(message);
                }
                else
                {
                    // GetResource throws when required fields are missing. The catch below logs
                    // that and skips this one message, and later messages are still processed.
                    var resource = GetResource(message, token);
                    AddOrUpdate(resource);
                }
            }
            else
            {
                _logger.LogWarning("Received message with null MonitoringCityWeatherType");
            }
        }
        catch (Exception ex)
        {
            // Every step is null-conditional because the exception may have come from a message
            // whose IBM MQ data, Data or queue manager name is null.
            var resourceName = message?.IBMMQMonitoringType?.Data?.Name ?? "unknown";
            var queueManager = message?.IBMMQMonitoringType?.QueueManagerName ?? "unknown";
            _logger.LogError(ex,
                "Error processing resource '{ResourceName}' from Queue Manager '{QueueManager}' - skipping this resource and continuing.",
                resourceName,
                queueManager);
        }

        // All work is synchronous, so the method returns a completed task and never awaits.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handle resource deletion messages from C# side.
    /// When a resource is deleted (i.e. Queue/Channel/Topic/Listener no longer exists),
    /// C# sends a deletion message with ResourceType, Data (name), and QueueManagerName.
    /// We find and remove the matching resource from our list.
    /// </summary>
    /// <param name="message">The deletion message from C#.</param>
    private void HandleResourceDeletion(MonitorUnionType message)
    {
        var mqMessage = message.IBMMQMonitoringType;
        // All three key parts (type, name and queue manager) are needed to rebuild the
        // ResourceKey. Partial messages are dropped with a warning instead of throwing.
        if (mqMessage == null || !mqMessage.ResourceType.HasValue || mqMessage.Data == null || mqMessage.QueueManagerName == null)
        {
            _logger.LogWarning("Received deletion message with incomplete IBM MQ data");
            return;
        }

        // Map IBM MQ resource type to Gallerel category ID
        var categoryId = MapResourceTypeToCategory(mqMessage.ResourceType.Value);

        // Find and remove the resource from our list and index
        var key = new ResourceKey(mqMessage.Data.Name, mqMessage.QueueManagerName, categoryId);
        // The category comes from the message's ResourceType, while AddOrUpdate uses the type
        // worked out from RawQueueData. The resource is found only if both give the same category,
        // for example an alias queue sent as AliasQueue in both messages.
        if (_resourceIndex.TryGetValue(key, out var resourceToRemove))
        {
            // Both collections are changed together so the index never points to a resource that
            // is no longer in the list.
            Resources.Remove(resourceToRemove);
            _resourceIndex.Remove(key);

            _logger.LogInformation(
                "IBM MQ: Removed {ResourceType} '{ResourceName}' from Queue Manager '{QueueManager}' (resource no longer exists)",
                mqMessage.ResourceType,
                mqMessage.Data.Name,
                mqMessage.QueueManagerName);
        }
        else
        {
            // A delete for an unknown key is expected, for example after a restart or a repeated
            // delete, so it is logged only at debug level.
            _logger.LogDebug(
                "IBM MQ: Deletion requested for {ResourceType} '{ResourceName}' from Queue Manager '{QueueManager}', but resource was not found in the list",
                mqMessage.ResourceType,
                mqMessage.Data.Name,
                mqMessage.QueueManagerName);
        }
    }

    /// <summary>
    /// Get resource object for monitoring.
    /// </summary>
    /// <param name="message"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    private Resource GetResource(MonitorUnionType message, CancellationToken token)
    {
        // The token is accepted but ignored, so a cancellation request does not stop a resource
        // that is already being built.
        _ = token; // CancellationToken not used in this method

        var mqMessage = message.IBMMQMonitoringType;

        // Validate required message properties
        if (!mqMessage.ResourceType.HasValue || mqMessage.Data == null || mqMessage.QueueManagerName == null)
        {
            throw new InvalidOperationException("GetResource called with incomplete IBM MQ data");
        }

        // Determine the actual resource type from raw data (now that C# sends simplified data)
        var resourceTypeForDisplay = mqMessage.ResourceType.Value;
        // The status sent in the message is the default. The type-specific checks below may
        // replace it.
        ResourceStatusCodeDto resourceStatus = mqMessage.Data.StatusCode;
        string statusMessage = mqMessage.Data.LogText ?? string.Empty;

        // If we have raw queue data from C#, use it to determine the status
        if (mqMessage.RawQueueData != null && mqMessage.QueueManagerConfig != null)
        {
            try
            {
                // Determine the actual queue type (LocalQueue converted to ModelQueue if needed)
                resourceTypeForDisplay = this.DetermineQueueType(mqMessage.RawQueueData.QueueType);

                if (resourceTypeForDisplay == ResourceType.AliasQueue)
                {
                    var (aliasResourceStatus, aliasStatusMessage) = this.DetermineAliasQueueStatus(mqMessage.RawQueueData,
                        mqMessage.AllQueueNames ?? new List<string>(),
                        mqMessage.AllTopicNames ?? new List<string>());
                    // For alias queues an Ok result keeps the incoming status. A warning or error
                    // replaces it.
                    if (aliasResourceStatus != ResourceStatusCodeDto.Ok)
                    {
                        resourceStatus = aliasResourceStatus;
                        statusMessage = aliasStatusMessage ?? string.Empty;
                    }
                }
                else // Then we are dealing with a queue
                {
                    // For other queues the result always replaces the incoming status, including
                    // Ok, which clears an earlier warning or error.
                    var (queueResourceStatus, queueStatusMessage) = DetermineQueueStatus(mqMessage.RawQueueData, mqMessage.QueueManagerConfig);
                    resourceStatus = queueResourceStatus;
                    statusMessage = queueStatusMessage ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Error determining queue status for '{QueueName}' from Queue Manager '{Manager}'. Defaulting to ERROR status.",
                    mqMessage.RawQueueData.Name, mqMessage.QueueManagerName);
                // Any failure while checking the queue is reported as Error with a generic text,
                // so a bad queue is never shown as Ok.
                resourceStatus = ResourceStatusCodeDto.Error;
                statusMessage = "Error evaluating queue status. Check diagnostic logs for details.";
            }
        }

        // Apply channel status logic (stopped/paused/retrying are error states)
        if (resourceTypeForDisplay == ResourceType.Channel || resourceTypeForDisplay == ResourceType.ClientConnection)
        {
            try
            {
                // An empty or non-numeric ChannelStatus leaves the status unchanged instead of
                // counting as an error.
                if (!string.IsNullOrEmpty(mqMessage.Data.ChannelStatus) &&
                    int.TryParse(mqMessage.Data.ChannelStatus, out var channelStatus))
                {
                    var (channelResourceStatus, channelStatusMessage) = this.DetermineChannelStatus(channelStatus);
                    if (channelResourceStatus != ResourceStatusCodeDto.Ok)
                    {
                        resourceStatus = channelResourceStatus;
                        statusMessage = channelStatusMessage ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Error determining channel status for '{ChannelName}' from Queue Manager '{Manager}'. Defaulting to ERROR status.",
                    mqMessage.Data.Name, mqMessage.QueueManagerName);
                resourceStatus = ResourceStatusCodeDto.Error;
                statusMessage = "Error evaluating channel status. Check diagnostic logs for details.";
            }
        }

        // Apply listener status logic
        if (resourceTypeForDisplay == ResourceType.Listener)
        {
            try
            {
                // A null ListenerIsRunning means the state is unknown, so the incoming status is
                // kept. Only an explicit false sets Error.
                if (mqMessage.Data.ListenerIsRunning.HasValue)
                {
                    if (!mqMessage.Data.ListenerIsRunning.Value)
                    {
                        resourceStatus = ResourceStatusCodeDto.Error;
                        statusMessage = "Not running";
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Error determining listener status for '{ListenerName}' from Queue Manager '{Manager}'. Defaulting to ERROR status.",
                    mqMessage.Data.Name, mqMessage.QueueManagerName);
                resourceStatus = ResourceStatusCodeDto.Error;
                statusMessage = "Error evaluating listener status. Check diagnostic logs for details.";
            }
        }

        // Apply topic status logic
        if (resourceTypeForDisplay == ResourceType.Topic)
        {
            try
            {
                var (topicResourceStatus, topicStatusMessage) = DetermineTopicStatus(mqMessage.Data);
                if (topicResourceStatus != ResourceStatusCodeDto.Ok)
                {
                    resourceStatus = topicResourceStatus;
                    statusMessage = topicStatusMessage ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Error determining topic status for '{TopicName}' from Queue Manager '{Manager}'. Defaulting to ERROR status.",
                    mqMessage.Data.Name, mqMessage.QueueManagerName);
                resourceStatus = ResourceStatusCodeDto.Error;
                statusMessage = "Error evaluating topic status. Check diagnostic logs for details.";
            }
        }


        // Map resource type to category
        var categoryId = MapResourceTypeToCategory(resourceTypeForDisplay);

        var resource = new Resource
        {
            Application = mqMessage.QueueManagerName,
            ApplicationDescription = $"IBM MQ Queue Manager: {mqMessage.QueueManagerName}",
            CategoryId = categoryId,
            Name = mqMessage.Data.Name,
            Description = mqMessage.Data.Description ?? string.Empty,
            StatusCode = resourceStatus,
            LogText = statusMessage,
            ErrorCode = resourceStatus == ResourceStatusCodeDto.Ok ? 0 : 1
        };

        return resource;
    }

    /// <summary>
    /// Map IBM MQ resource type enum to Gallerel category ID.
    /// </summary>
    /// <param name="resourceType"></param>
    /// <returns></returns>
    private int MapResourceTypeToCategory(ResourceType resourceType)
    {
        return resourceType switch
        {
            ResourceType.QueueManager => _categoryTypes.QueueManager.CategoryId,
            ResourceType.LocalQueue => _categoryTypes.LocalQueue.CategoryId,
            ResourceType.AliasQueue => _categoryTypes.AliasQueue.CategoryId,
            ResourceType.RemoteQueue => _categoryTypes.RemoteQueue.CategoryId,
            ResourceType.ClusterQueue => _categoryTypes.ClusterQueue.CategoryId,
            ResourceType.ModelQueue => _categoryTypes.ModelQueue.CategoryId,
            ResourceType.Channel => _categoryTypes.Channel.CategoryId,
            ResourceType.Topic => _categoryTypes.Topic.CategoryId,
            ResourceType.Listener => _categoryTypes.Listener.CategoryId,
            ResourceType.ClientConnection => _categoryTypes.ClientConnection.CategoryId,
            _ => HandleUnknownResourceType(resourceType)
        };
    }

    /// <summary>
    /// Handle unknown resource type with logging and safe fallback.
    /// </summary>
    /// <param name="resourceType">The unknown resource type.</param>
    /// <returns>LocalQueue category ID as safe fallback.</returns>
    private int HandleUnknownResourceType(ResourceType resourceType)
    {
        _logger.LogError(
            "Unknown resource type encountered: {ResourceType}. Defaulting to LocalQueue category.",
            resourceType
        );
        // Unknown types are filed under the LocalQueue category. Two unknown resources with the
        // same name on one queue manager therefore share a key.
        return _categoryTypes.LocalQueue.CategoryId;
    }

    /// <summary>
    /// Add or update resource in the list.
    /// OPTIMIZATION: Uses Dictionary for O(1) lookup instead of O(n) linear search.
    /// </summary>
    /// <param name="resource"></param>
    private void AddOrUpdate(Resource resource)
    {
        // Create composite key using Application (QueueManager name) + Category + Name
        // CRITICAL: Include QueueManager to prevent queues from different queue managers being treated as the same resource
        // Example: QUEUE.A on QueueManager1 vs QUEUE.A on QueueManager2 are different queues
        var key = new ResourceKey(resource.Name, resource.Application, resource.CategoryId);

        // The existing object is changed in place, so the same reference in Resources shows the
        // new values without any list operation.
        if (_resourceIndex.TryGetValue(key, out var existingResource))
        {
            // Update existing resource via index
            existingResource.Application = resource.Application;
            // Name, Application and CategoryId are already equal through the key, so only
            // description, status, log text and error code really change here.
            existingResource.ApplicationDescription = resource.ApplicationDescription;
            existingResource.Name = resource.Name;
            existingResource.Description = resource.Description;
            existingResource.CategoryId = resource.CategoryId;
            existingResource.StatusCode = resource.StatusCode;
            existingResource.LogText = resource.LogText;
            existingResource.ErrorCode = resource.ErrorCode;

            // Debug: Log QueueManager updates during initial discovery
            if (resource.CategoryId == _categoryTypes.QueueManager.CategoryId)
            {
                _logger.LogDebug(
                    "Updated Queue Manager resource: Name='{Name}', Application='{Application}', Status={Status}",
                    resource.Name, resource.Application, resource.StatusCode);
            }
        }
        else
        {
            // Add new resource and index it
            Resources.Add(resource);
            _resourceIndex[key] = resource;

            // Debug: Log QueueManager additions during initial discovery
            if (resource.CategoryId == _categoryTypes.QueueManager.CategoryId)
            {
                _logger.LogDebug(
                    "Added NEW Queue Manager resource: Name='{Name}', Application='{Application}', Status={Status}",
                    resource.Name, resource.Application, resource.StatusCode);
            }
        }
    }


    /// <summary>
    /// Determines the queue type based on the IBM MQ queue type code.
    /// </summary>
    /// <param name="mqQueueType">IBM MQ queue type code (1=Local, 2=Model, 3=Alias, 6=Remote, 7=Cluster).</param>
    /// <returns>Resource type.</returns>
    private ResourceType DetermineQueueType(int mqQueueType)
    {
        // Any code not listed, including 0 or negative values, is treated as a local queue.
        return mqQueueType switch
        {
            1 => ResourceType.LocalQueue,
            2 => ResourceType.ModelQueue,
            3 => ResourceType.AliasQueue,
            6 => ResourceType.RemoteQueue,
            7 => ResourceType.ClusterQueue,
            _ => ResourceType.LocalQueue
        };
    }

    /// <summary>
    /// Determines the status and message of a queue based on its attributes and warning/error rules.
    /// </summary>
    /// <param name="queue">The queue information to evaluate.</param>
    /// <param name="config">The queue manager configuration containing warning times and limits.</param>
    /// <returns>A tuple containing the resource status (Ok/Warning/Error) and an optional error message if warning or error conditions are met.</returns>
    /// <remarks>
    /// <para>
    /// This method only evaluates dynamic runtime state that changes over time:
    /// - Put/Get inhibition status (queue availability has changed)
    /// - Oldest message age (message age increases over time)
    /// - Queue depth (current at agent monitoring time)
    /// </para>
    /// <para>
    /// Configuration Precedence:
    /// 1. SpecificQueues - Per-queue overrides (if queue is listed, use these settings)
    /// 2. QueueManager - Queue manager defaults (general settings for all queues)
    /// </para>
    /// </remarks>
    public static (ResourceStatusCodeDto Status, string? Message) DetermineQueueStatus(
        IBM.Models.QueueInfo queue, IBM.Models.Settings.QueueManager config, IBM.Models.Settings.SpecificQueue? specificQueue = null)
    {
        // Check inhibition status first (critical error)
        if (queue.QueueType == 1 && queue.GetInhibited && queue.PutInhibited)
        {
            return (ResourceStatusCodeDto.Warning, "Inhibited - The queue is not operational");
        }

        // Get effective configuration (specific queue overrides override default queue manager settings, override global settings)
        var effectiveSpecificQueue = specificQueue ?? config.SpecificQueues?.FirstOrDefault(sq =>
            sq.Name.Equals(queue.Name, StringComparison.OrdinalIgnoreCase));

        // Get effective configuration (specific queue overrides or queue manager defaults - already resolved before)
        var warningTimeSpan = effectiveSpecificQueue?.WarningTimeSpan ?? config.WarningTimeSpan;
        var errorTimeSpan = effectiveSpecificQueue?.ErrorTimeSpan ?? config.ErrorTimeSpan;
        var evaluationType = effectiveSpecificQueue?.EvaluationType ?? config.EvaluationType;
        var warningLimit = effectiveSpecificQueue?.WarningLimit ?? config.WarningLimit;
        var errorLimit = effectiveSpecificQueue?.ErrorLimit ?? config.ErrorLimit;
        var warningQuota = effectiveSpecificQueue?.WarningQuota ?? config.WarningQuota;
        var errorQuota = effectiveSpecificQueue?.ErrorQuota ?? config.ErrorQuota;

        // Collect status messages - we'll combine them if multiple conditions are met
        var statusMessages = new List<string>();



        // SPECIFIC REQUIREMENT: Message Age Thresholds (Critical - Oldest Message Age check)
        if (queue.OldestMessageTime.HasValue)
        {
            // The age is measured against UtcNow, so OldestMessageTime must be in UTC. For
            // example, a message put 90 minutes ago with a 1-hour error span gives Error at once.
            var messageAge = DateTime.UtcNow - queue.OldestMessageTime.Value;
            // The comparison is strict, so an age exactly equal to the threshold does not trigger.
            if (messageAge > errorTimeSpan)
            {
                statusMessages.Add($"Oldest message age ({messageAge:dd\\.hh\\:mm\\:ss}) exceeds error threshold ({errorTimeSpan:dd\\.hh\\:mm\\:ss})");
                // Error time span is critical - return immediate error
                return (ResourceStatusCodeDto.Error, string.Join("; ", statusMessages));
            }
            // A warning about age is kept in the list, so a later depth error can still replace it
            // with Error.
            if (messageAge > warningTimeSpan)
            {
                statusMessages.Add($"Oldest message age ({messageAge:dd\\.hh\\:mm\\:ss}) exceeds warning threshold ({warningTimeSpan:dd\\.hh\\:mm\\:ss})");
            }
        }

        // SPECIFIC REQUIREMENT: Queue Depth Evaluation (Critical)
        if (evaluationType != IBM.Models.Settings.EvaluationType.Disabled)
        {
            var currentDepth = queue.CurrentDepth;
            var maxDepth = queue.MaxDepth;
            // For example, depth 450 out of 5000 gives 9.0%. When MaxDepth is 0 the percent is 0,
            // so percent quotas never trigger.
            var depthPercent = maxDepth > 0 ? (currentDepth * 100.0 / maxDepth) : 0;

            switch (evaluationType)
            {
                case IBM.Models.Settings.EvaluationType.Fixed:
                    // Fixed limits - critical error indicator
                    if (errorLimit >= 0 && currentDepth >= errorLimit)
                    {
                        statusMessages.Add($"Queue depth ({currentDepth}) exceeds error limit ({errorLimit})");
                        return (ResourceStatusCodeDto.Error, string.Join("; ", statusMessages));
                    }
                    if (warningLimit >= 0 && currentDepth >= warningLimit)
                    {
                        statusMessages.Add($"Queue depth ({currentDepth}) exceeds warning limit ({warningLimit})");
                    }
                    break;

                case IBM.Models.Settings.EvaluationType.Percent:
                    // Percentage quotas - critical error indicator
                    if (errorQuota > 0 && depthPercent >= errorQuota)
                    {
                        statusMessages.Add($"Queue depth ({depthPercent:F1}%) exceeds error quota ({errorQuota}%)");
                        return (ResourceStatusCodeDto.Error, string.Join("; ", statusMessages));
                    }
                    if (warningQuota > 0 && depthPercent >= warningQuota)
                    {
                        statusMessages.Add($"Queue depth ({depthPercent:F1}%) exceeds warning quota ({warningQuota}%)");
                    }
                    break;

                case IBM.Models.Settings.EvaluationType.ComesFirst:
                    // Either limit/quota met - critical error indicator
                    if ((errorLimit >= 0 && currentDepth >= errorLimit) || (errorQuota > 0 && depthPercent >= errorQuota))
                    {
                        statusMessages.Add($"Queue depth ({currentDepth}, {depthPercent:F1}%) exceeds thresholds");
                        return (ResourceStatusCodeDto.Error, string.Join("; ", statusMessages));
                    }
                    if ((warningLimit >= 0 && currentDepth >= warningLimit) || (warningQuota > 0 && depthPercent >= warningQuota))
                    {
                        statusMessages.Add($"Queue depth ({currentDepth}, {depthPercent:F1}%) approaching limits");
                    }
                    break;
            }
        }

        // Return warning status if any non-critical conditions were met
        if (statusMessages.Any())
        {
            // Age and depth warnings are combined into a single Warning text separated by "; ".
            return (ResourceStatusCodeDto.Warning, string.Join("; ", statusMessages));
        }

        return (ResourceStatusCodeDto.Ok, null);
    }


    /// <summary>
    /// Determines the channel status based on IBM MQ CHSTATUS field.
    /// Channels in STOPPED, PAUSED, or RETRYING states are error conditions.
    /// </summary>
    /// <param name="channelStatus">The CHSTATUS code from IBM MQ (STATUS_STOPPED=6, STATUS_PAUSED=8, STATUS_RETRYING=5).</param>
    /// <returns>A tuple containing the resource status (Ok/Error) and an optional error message.</returns>
    private (ResourceStatusCodeDto Status, string? Message) DetermineChannelStatus(int channelStatus)
    {
        // IBM MQ Channel Status codes that indicate error conditions
        // STATUS_STOPPED = 6, STATUS_PAUSED = 8, STATUS_RETRYING = 5
        return channelStatus switch
        {
            6 => (ResourceStatusCodeDto.Error, "Stopped"),
            8 => (ResourceStatusCodeDto.Error, "Paused"),
            5 => (ResourceStatusCodeDto.Error, "Retrying"),
            _ => (ResourceStatusCodeDto.Ok, null)
        };
    }

    /// <summary>
    /// Determines the topic status based on IBM MQ topic attributes.
    /// Topics with PutInhibited=true or SubscriberCount=0 are warning conditions.
    /// </summary>
    /// <param name="topicData">The topic resource data from IBM MQ.</param>
    /// <returns>A tuple containing the resource status (Ok/Warning) and an optional warning message.</returns>
    private (ResourceStatusCodeDto Status, string? Message) DetermineTopicStatus(ResourceData topicData)
    {
        var statusMessages = new List<string>();

        // Check if topic is put-inhibited
        if (topicData.PutInhibited.HasValue && topicData.PutInhibited.Value)
        {
            statusMessages.Add("Put is inhibited, the topic is not operational");
        }

        // Check if topic has no subscribers
        if (topicData.SubscriberCount.HasValue && topicData.SubscriberCount.Value == 0)
        {
            statusMessages.Add("Configuration error, there are no subscriptions, the topic is not operational");
        }

        // Return warning if any error conditions were found
        if (statusMessages.Any())
        {
            // Both topic findings give only Warning, never Error. Their texts are joined with ".
            // ".
            return (ResourceStatusCodeDto.Warning, string.Join(". ", statusMessages));
        }

        return (ResourceStatusCodeDto.Ok, null);
    }

    /// <summary>
    /// Determines the alias queue status based on target resource availability and inhibition.
    /// Alias queues are error conditions when target Queue/Topic does not exist.
    /// </summary>
    /// <param name="aliasQueue">The alias queue data from IBM MQ.</param>
    /// <param name="allQueueNames">All available queue names on the queue manager, used to validate target queue existence.</param>
    /// <param name="allTopicNames">All available topic names on the queue manager, used to validate target topic existence.</param>
    /// <returns>A tuple containing the resource status (Ok/Warning/Error) and an optional error message.</returns>
    /// <remarks>
    /// <para>
    /// Checks performed:
    /// 1. Alias queue inhibition (GET and PUT disabled) - Critical blocker prevents all processing
    /// 2. Target object name extraction - Validates BaseQName is not empty or whitespace
    /// 3. Target object type validation - Distinguishes between Queue (BaseQueueType=0) and Topic (BaseQueueType=1)
    /// 4. Target object existence - Scans QueueManager inventory for named Queue or Topic
    /// </para>
    /// <para>
    /// Return values:
    /// - Status.Ok: Alias queue is fully operational
    /// - Status.Warning: Alias queue is inhibited (GET and PUT disabled) or has no target name
    /// - Status.Error: Alias queue target not found in queue manager
    /// </para>
    /// </remarks>
    private (ResourceStatusCodeDto Status, string? Message) DetermineAliasQueueStatus(
        IBM.Models.QueueInfo aliasQueue, List<string> allQueueNames, List<string> allTopicNames)
    {
        // SPECIFIC REQUIREMENT #3: Check if alias queue is inhibited
        if (aliasQueue.GetInhibited && aliasQueue.PutInhibited)
        {
            return (ResourceStatusCodeDto.Warning, "Inhibited - The Alias queue is not operational");
        }

        // SPECIFIC REQUIREMENT #4: Check if alias queue has a valid target
        if (string.IsNullOrWhiteSpace(aliasQueue.BaseQueueName))
        {
            // A null BaseQueueType is treated as a queue target (0). Either way, a missing target
            // name is a Warning, not an Error.
            return aliasQueue.BaseQueueType == null || aliasQueue.BaseQueueType == 0
                ? (ResourceStatusCodeDto.Warning, "Missing base object of queue type")
                : (ResourceStatusCodeDto.Warning, "Missing base object of topic type");
        }

        // SPECIFIC REQUIREMENT #5: Validate target type and verify target exists
        var targetName = aliasQueue.BaseQueueName.Trim();
        var targetExists = false;

        // Any BaseQueueType other than null, 0 or 1 skips the existence check and falls through to
        // Ok.
        if (aliasQueue.BaseQueueType == null || aliasQueue.BaseQueueType == 0)
        {
            // Target must be a Queue - verify it exists in queue manager inventory
            var queueNamesHashSet = new HashSet<string>(
                allQueueNames.Select(q => q.Trim()),
                StringComparer.OrdinalIgnoreCase);
            targetExists = queueNamesHashSet.Contains(targetName);

            if (!targetExists)
            {
                // An empty inventory list means every queue target counts as missing and returns
                // Error.
                return (ResourceStatusCodeDto.Error, $"An invalid configuration has been detected, or there is an access rights issue. The base queue '{targetName}' no longer exists or cannot be accessed");
            }
        }
        else if (aliasQueue.BaseQueueType == 1)
        {
            // Target must be a Topic - verify it exists in queue manager inventory
            var topicNamesHashSet = new HashSet<string>(
                allTopicNames.Select(t => t.Trim()),
                StringComparer.OrdinalIgnoreCase);
            targetExists = topicNamesHashSet.Contains(targetName);

            if (!targetExists)
            {
                return (ResourceStatusCodeDto.Error, $"An invalid configuration has been detected, or there is an access rights issue. The base topic '{targetName}' no longer exists or cannot be accessed");
            }
        }

        return (ResourceStatusCodeDto.Ok, null);
    }
}
