/*
 * Turns Event Grid monitoring messages into Resource entries held in the Resources collection,
 * which persists across calls. ProcessAsync skips messages without Event Grid data and treats a
 * message flagged InitialCollectionComplete as a marker only. For other messages it handles topics
 * first, then subscriptions: items flagged Delete are removed, and all others are evaluated into a
 * status and added or replaced. Topics use CategoryId 13 with an Application of "display
 * name/resource group", and subscriptions use 14 with "display name/resource group/topic name".
 * The evaluation and deletion paths build these values independently, so they must stay in step.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.EventGrid.Monitoring.Processors;

public class EventGridMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ICategoryTypeService _categoryTypes;
    private readonly ILogger<EventGridMonitorDataProcessor> _logger;

    /// <summary>
    /// This is set only by a marker message and is never reset here.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    public SourceType HandledType => SourceType.MonitoringEventGrid;

    /// <summary>
    /// This is shared state across all messages; entries stay until a later message replaces or
    /// deletes them.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    public EventGridMonitorDataProcessor(
        ICategoryTypeService categoryTypes,
        ILogger<EventGridMonitorDataProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    /// <summary>
    /// The work is synchronous. An exception is logged and swallowed, so items handled before the
    /// failing one stay applied.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            var eventGridUnion = message.EventGridMonitoringType;

            if (eventGridUnion == null)
            {
                _logger.LogWarning("Received message with null EventGridMonitoringType");
                return Task.CompletedTask;
            }

            // A marker message's Topics and Subscriptions lists are ignored, even if they are not
            // empty.
            if (eventGridUnion.InitialCollectionComplete)
            {
                InitialProsessingComplete = true;
                return Task.CompletedTask;
            }

            // Topics go first, so a subscription in the same message as its topic's deletion is
            // evaluated afterwards and added back.
            foreach (var topicData in eventGridUnion.Topics)
            {
                if (topicData.Delete)
                {
                    HandleResourceDeletion(topicData);
                    continue;
                }

                var resource = EvaluateTopic(topicData);
                AddOrUpdate(resource);
            }

            foreach (var subscriptionData in eventGridUnion.Subscriptions)
            {
                if (subscriptionData.Delete)
                {
                    HandleResourceDeletion(subscriptionData);
                    continue;
                }

                var resource = EvaluateSubscription(subscriptionData);
                AddOrUpdate(resource);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing Azure Event Grid data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    private Resource EvaluateTopic(Agent.Azure.DataPipelines.EventGrid.Monitoring.Models.EventGridTopicData topicData)
    {
        // This must equal the topic category used in HandleResourceDeletion, or deletions will not
        // find the entry.
        var topicCategoryId = 13;

        // For example, "Prod" and "rg-events" give "Prod/rg-events". This is the Application that
        // topic deletion matches on.
        var application = topicData.SubscriptionDisplayName + "/" + topicData.ResourceGroup;

        var resource = new Resource
        {
            Name = topicData.TopicName,
            Description = "Event Grid topic in " + topicData.ResourceGroup,
            CategoryId = topicCategoryId,
            Application = application,
            ApplicationDescription = application,
            StatusCode = ResourceStatusCodeDto.Success,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Check provisioning state
        var provisioningState = topicData.ProvisioningState ?? string.Empty;
        // A null state becomes empty, fails the comparison, and is reported as Failure with empty
        // LogText. The comparison ignores case, so "succeeded" passes.
        if (!string.Equals(provisioningState, "Succeeded", StringComparison.OrdinalIgnoreCase))
        {
            resource.StatusCode = ResourceStatusCodeDto.Failure;
            resource.LogText = provisioningState;

            _logger.LogWarning("Event Grid topic '{TopicName}' has non-succeeded provisioning state: {State}",
                topicData.TopicName, provisioningState);

            return resource;
        }

        // Topic without subscriptions is not operational
        if (topicData.SubscriptionCount == 0)
        {
            // Only topics whose provisioning succeeded get here. An unused topic is a Warning, not
            // a Failure; otherwise the topic falls through as Success.
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = "Bad configuration - Not operational. There are no Event Subscriptions configured for this Event Grid Topic";

            _logger.LogDebug("Event Grid topic '{TopicName}' has no subscriptions", topicData.TopicName);

            return resource;
        }

        return resource;
    }

    private Resource EvaluateSubscription(Agent.Azure.DataPipelines.EventGrid.Monitoring.Models.EventGridSubscriptionData subscriptionData)
    {
        var subscriptionCategoryId = 14;

        // For example, "Prod/rg-events/orders". The topic's deletion looks for child subscriptions
        // under this exact value.
        var application = $"{subscriptionData.SubscriptionDisplayName}/{subscriptionData.ResourceGroup}/{subscriptionData.TopicName}";

        var resource = new Resource
        {
            Name = subscriptionData.SubscriptionName,
            Description = "Event subscription for " + subscriptionData.TopicName,
            CategoryId = subscriptionCategoryId,
            Application = application,
            ApplicationDescription = "Azure Event Grid Monitoring",
            StatusCode = ResourceStatusCodeDto.Success,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Check provisioning state
        var provisioningState = subscriptionData.ProvisioningState?.ToLowerInvariant() ?? "";
        // Only "failed", in any case, counts. Unlike topics, states such as "Updating" are not
        // failures and go on to the dead-letter check. ErrorCode is set to 1 only here.
        if (provisioningState == "failed")
        {
            resource.StatusCode = ResourceStatusCodeDto.Failure;
            resource.LogText = "Event subscription provisioning failed";
            resource.ErrorCode = 1;

            _logger.LogWarning("Event subscription '{TopicName}/{SubscriptionName}' has failed provisioning state",
                subscriptionData.TopicName, subscriptionData.SubscriptionName);

            return resource;
        }

        // Check dead letter destination
        if (string.IsNullOrEmpty(subscriptionData.DeadLetterDestination))
        {
            // Null or empty destinations give a Warning. Because the failure check runs first, a
            // failed subscription is never reported for dead-lettering.
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = "Bad configuration - No Dead letter destination set for this subscription. Either because the DEAD-LETTERING destination has been removed or it's not even set initially.";

            _logger.LogDebug("Event subscription '{TopicName}/{SubscriptionName}' has no dead letter destination configured",
                subscriptionData.TopicName, subscriptionData.SubscriptionName);

            return resource;
        }

        // No critical issues found
        return resource;
    }

    /// <summary>
    /// Handles deletion of an Event Grid topic resource and all its associated child subscription resources.
    /// </summary>
    private void HandleResourceDeletion(Agent.Azure.DataPipelines.EventGrid.Monitoring.Models.EventGridTopicData topicData)
    {
        // These ids and formats repeat those in EvaluateTopic and EvaluateSubscription. Changing
        // either side alone breaks deletion matching.
        var topicCategoryId = 13;
        var subscriptionCategoryId = 14;
        var topicApplication = topicData.SubscriptionDisplayName + "/" + topicData.ResourceGroup;
        var subscriptionApplication = $"{topicData.SubscriptionDisplayName}/{topicData.ResourceGroup}/{topicData.TopicName}";

        // Remove the topic resource
        RemoveResource(topicData.TopicName, topicApplication, topicCategoryId);

        // Remove all child subscription resources under this topic
        var childSubscriptions = Resources
            .Where(r => r.Application == subscriptionApplication && r.CategoryId == subscriptionCategoryId)
            .ToList();

        // The matches are copied with ToList first, so removing them does not modify the
        // collection while the query enumerates it. Children are removed even if the topic itself
        // was not found.
        foreach (var child in childSubscriptions)
        {
            Resources.Remove(child);
            _logger.LogDebug("Removed child subscription '{Name}' under deleted topic '{TopicName}'",
                child.Name, topicData.TopicName);
        }
    }

    /// <summary>
    /// Handles deletion of an Event Grid subscription resource.
    /// </summary>
    private void HandleResourceDeletion(Agent.Azure.DataPipelines.EventGrid.Monitoring.Models.EventGridSubscriptionData subscriptionData)
    {
        var subscriptionCategoryId = 14;
        // This must match the format in EvaluateSubscription. A subscription already removed by
        // its topic's cascade is not found here and logs a warning.
        var application = $"{subscriptionData.SubscriptionDisplayName}/{subscriptionData.ResourceGroup}/{subscriptionData.TopicName}";

        RemoveResource(subscriptionData.SubscriptionName, application, subscriptionCategoryId);
    }

    /// <summary>
    /// Removes a resource from the Resources collection by matching Name, Application, and CategoryId.
    /// </summary>
    private void RemoveResource(string name, string application, int categoryId)
    {
        // Every entry matching all three keys is removed, and the count of removed entries is
        // checked below.
        var removed = Resources.RemoveAll(r =>
            r.Name == name &&
            r.Application == application &&
            r.CategoryId == categoryId);

        if (removed == 0)
        {
            _logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion", name, application, categoryId);
            return;
        }

        _logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
    }

    private void AddOrUpdate(Resource resource)
    {
        // Matching here uses Name and Application only; unlike RemoveResource, CategoryId is not
        // part of the match. A re-evaluated resource therefore takes the place of its earlier
        // entry with the new status.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);
    }
}
