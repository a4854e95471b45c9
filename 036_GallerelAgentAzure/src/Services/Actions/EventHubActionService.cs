/*
 * Sends messages to Azure Event Hubs, reads hub and namespace details, builds the anonymous
 * view-model objects for the detail, post and edit forms, saves per-hub data-flow monitoring
 * overrides, and lists partition runtime data for a consumer group. Most Azure calls follow the
 * same path: resolve a configured subscription from the agent settings, open a connection through
 * the factory, then create a new EventHubManager bound to that subscription and resource group.
 * The form methods take an applicationName whose slash-separated tokens give subscription,
 * resource group and namespace. Result-style methods turn every failure into a Failed result,
 * while the view-model methods treat live Azure lookups as best-effort and rethrow only other
 * errors. All work runs synchronously, and each method hands back an already-completed task.
 */
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.EventHub;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service for Event Hub management operations and view model generation.
/// Provides functionality to send messages, query Event Hub details, and generate post view model data.
/// </summary>
public class EventHubActionService(
    ILogger<EventHubActionService> logger,
    IAzureApiConnectionFactory connectionFactory,
    IOptionsMonitor<AgentSettingsModel> settings,
    ISubscriptionDisplayNameCache subscriptionDisplayNameCache,
    IAzurePortalLinkService portalLinkService,
    ISaveProtectedSettingsService saveProtectedSettingsService) : IEventHubActionService {
    /// <summary>
    /// Sends a message to an Azure Event Hub using the existing EventHubManager
    /// </summary>
    /// <param name="namespaceName">The name of the Event Hub namespace</param>
    /// <param name="eventHubName">The name of the Event Hub</param>
    /// <param name="subscriptionId">The Azure subscription ID</param>
    /// <param name="resourceGroupName">The resource group name</param>
    /// <param name="message">The message content to send</param>
    /// <param name="partitionKey">Optional partition key for message routing</param>
    /// <param name="properties">Optional custom message properties</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Result of the send operation</returns>
    public Task<EventHubSendResult> SendMessageAsync(string namespaceName, string eventHubName, string subscriptionId, string resourceGroupName, string message, string partitionKey = null, Dictionary<string, string> properties = null, CancellationToken cancellationToken = default) {
        // The call is logged before any validation, so rejected requests still leave an
        // information entry with the raw values they carried.
        logger.LogInformation("Sending message to Event Hub '{EventHubName}' in namespace '{NamespaceName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            eventHubName, namespaceName, subscriptionId, resourceGroupName);

        // The checks run in a fixed order and the first blank argument ends the call with a Failed
        // result, so only one problem is reported at a time; null names are replaced by empty
        // strings so the result never holds a null.
        if (string.IsNullOrWhiteSpace(namespaceName)) {
            return Task.FromResult(EventHubSendResult.Failed(
                namespaceName ?? string.Empty,
                eventHubName ?? string.Empty,
                "Namespace name is required",
                "The namespaceName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(eventHubName)) {
            return Task.FromResult(EventHubSendResult.Failed(
                namespaceName,
                eventHubName ?? string.Empty,
                "Event Hub name is required",
                "The eventHubName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId)) {
            return Task.FromResult(EventHubSendResult.Failed(
                namespaceName,
                eventHubName,
                "Subscription ID is required",
                "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName)) {
            return Task.FromResult(EventHubSendResult.Failed(
                namespaceName,
                eventHubName,
                "Resource group name is required",
                "The resourceGroupName parameter cannot be null or empty."));
        }

        // A message made only of whitespace counts as missing, just like null or empty.
        if (string.IsNullOrWhiteSpace(message)) {
            return Task.FromResult(EventHubSendResult.Failed(
                namespaceName,
                eventHubName,
                "Message is required",
                "The message parameter cannot be null or empty."));
        }

        // Everything from the subscription lookup to the send sits in this try, so a thrown
        // exception becomes a Failed result carrying ex.Message instead of escaping to the caller.
        try {
            // Only subscriptions present in the agent settings can be used; an ID that is valid in
            // Azure but not configured is rejected here.
            var subscription = FindSubscription(subscriptionId);
            if (subscription is null) {
                return Task.FromResult(EventHubSendResult.Failed(
                    namespaceName,
                    eventHubName,
                    $"Subscription '{subscriptionId}' not found in configured subscriptions",
                    "Ensure the subscription is configured in the agent monitoring settings."));
            }

            // A new connection and manager are built on every call; the manager is bound to
            // subscription and resource group, and namespace and hub are passed with each
            // operation.
            var connection = connectionFactory.CreateForSubscription(subscription);
            var eventHubManager = new EventHubManager(connection, subscriptionId, resourceGroupName);
            // Only namespace, hub and message body reach the manager, and it reports the outcome
            // as a bool.
            var success = eventHubManager.SendToEventHub(namespaceName, eventHubName, message);

            if (success) {
                return Task.FromResult(EventHubSendResult.Succeeded(
                    namespaceName,
                    eventHubName,
                    $"Message sent successfully to Event Hub '{eventHubName}' in namespace '{namespaceName}'"));
            } else {
                // A false return yields a failure with no detail text, unlike the exception path
                // below, which adds ex.Message.
                return Task.FromResult(EventHubSendResult.Failed(
                    namespaceName,
                    eventHubName,
                    $"Failed to send message to Event Hub '{eventHubName}'"));
            }
        } catch (Exception ex) {
            // Only exceptions are logged at error level; validation and not-found failures rely on
            // the information entry written at the start.
            logger.LogError(ex, "Error sending message to Event Hub '{EventHubName}' in namespace '{NamespaceName}'",
                eventHubName, namespaceName);

            return Task.FromResult(EventHubSendResult.Failed(
                namespaceName,
                eventHubName,
                $"Error sending message to Event Hub '{eventHubName}'",
                ex.Message));
        }
    }

    /// <summary>
    /// Gets details for a specific Event Hub using the existing EventHubManager
    /// </summary>
    /// <param name="namespaceName">The name of the Event Hub namespace</param>
    /// <param name="eventHubName">The name of the Event Hub</param>
    /// <param name="subscriptionId">The Azure subscription ID</param>
    /// <param name="resourceGroupName">The resource group name</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Details of the Event Hub</returns>
    public Task<EventHubDetailsResult> GetDetailsAsync(string namespaceName, string eventHubName, string subscriptionId, string resourceGroupName, CancellationToken cancellationToken = default) {
        // Same validation order and Failed-result style as SendMessageAsync, without the message
        // check.
        logger.LogInformation("Getting details for Event Hub '{EventHubName}' in namespace '{NamespaceName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            eventHubName, namespaceName, subscriptionId, resourceGroupName);

        if (string.IsNullOrWhiteSpace(namespaceName)) {
            return Task.FromResult(EventHubDetailsResult.Failed(
                namespaceName ?? string.Empty,
                eventHubName ?? string.Empty,
                "Namespace name is required",
                "The namespaceName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(eventHubName)) {
            return Task.FromResult(EventHubDetailsResult.Failed(
                namespaceName,
                eventHubName ?? string.Empty,
                "Event Hub name is required",
                "The eventHubName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId)) {
            return Task.FromResult(EventHubDetailsResult.Failed(
                namespaceName,
                eventHubName,
                "Subscription ID is required",
                "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName)) {
            return Task.FromResult(EventHubDetailsResult.Failed(
                namespaceName,
                eventHubName,
                "Resource group name is required",
                "The resourceGroupName parameter cannot be null or empty."));
        }

        // Exceptions from the connection, the manager or the hub lookup are caught below and
        // reported as a Failed result.
        try {
            var subscription = FindSubscription(subscriptionId);
            if (subscription is null) {
                return Task.FromResult(EventHubDetailsResult.Failed(
                    namespaceName,
                    eventHubName,
                    $"Subscription '{subscriptionId}' not found in configured subscriptions",
                    "Ensure the subscription is configured in the agent monitoring settings."));
            }

            var connection = connectionFactory.CreateForSubscription(subscription);
            var eventHubManager = new EventHubManager(connection, subscriptionId, resourceGroupName);
            var eventHub = eventHubManager.GetEventHub(namespaceName, eventHubName);

            // A hub that does not exist comes back as null rather than as an exception, and is
            // reported as a plain not-found failure.
            if (eventHub is null) {
                return Task.FromResult(EventHubDetailsResult.Failed(
                    namespaceName,
                    eventHubName,
                    $"Event Hub '{eventHubName}' not found in namespace '{namespaceName}'"));
            }

            // Try to get consumer group details
            var consumerGroups = new List<string>();
            // Consumer groups are read in their own try, so a failure here only logs a warning and
            // the details still succeed with an empty group list.
            try {
                var consumerGroupDescriptions = eventHubManager.GetConsumersGroup(namespaceName, eventHubName);
                if (consumerGroupDescriptions is not null) {
                    // Names are kept exactly as Azure returns them, including "$Default"; only the
                    // view-model methods rename that group. Null names become empty strings.
                    consumerGroups.AddRange(consumerGroupDescriptions.Select(cg => cg.Name ?? string.Empty));
                }
            } catch (Exception ex) {
                logger.LogWarning(ex, "Failed to retrieve consumer groups for Event Hub '{EventHubName}'", eventHubName);
            }

            // Properties may be null; then partition count and retention fall back to 0, status to
            // "Active", and both timestamps to null.
            var properties = eventHub.Properties;

            // CreatedAt and UpdatedAt are wrapped with a zero offset, so their clock values are
            // reported as UTC.
            return Task.FromResult(EventHubDetailsResult.Succeeded(
                namespaceName,
                eventHubName,
                $"Successfully retrieved details for Event Hub '{eventHubName}'",
                properties?.PartitionCount ?? 0,
                properties?.PartitionIds,
                (long)(properties?.MessageRetentionInDays ?? 0),
                properties?.Status ?? "Active",
                consumerGroups.Count,
                consumerGroups,
                createdAtUtc: properties != null ? new DateTimeOffset(properties.CreatedAt, TimeSpan.Zero) : null,
                updatedAtUtc: properties != null ? new DateTimeOffset(properties.UpdatedAt, TimeSpan.Zero) : null));
        } catch (Exception ex) {
            logger.LogError(ex, "Error getting details for Event Hub '{EventHubName}' in namespace '{NamespaceName}'",
                eventHubName, namespaceName);

            return Task.FromResult(EventHubDetailsResult.Failed(
                namespaceName,
                eventHubName,
                $"Error retrieving details for Event Hub '{eventHubName}'",
                ex.Message));
        }
    }

    /// <summary>
    /// Gets Event Hub details view model data for form generation
    /// </summary>
    /// <param name="resourceName">Event Hub name</param>
    /// <param name="applicationName">Full application name string</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Details view model data object</returns>
    public Task<object> GetEventHubDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default) {
        logger.LogDebug("Getting Event Hub details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // Live Azure reads below have their own catches, so this outer handler only sees failures
        // in parsing, connection setup or building the model, which are logged and rethrown to the
        // caller.
        try {
            // With an applicationName such as "sub-id/rg-app/ns-orders", token 1 gives resource
            // group "rg-app" and token 2 namespace "ns-orders"; resourceName is the hub itself.
            var (tokens, subscriptionSettings) = ParseEventHubApplicationName(applicationName);
            var subscriptionId = tokens.Length > 0 ? tokens[0] : string.Empty;
            var resourceGroup = tokens.Length > 1 ? tokens[1] : string.Empty;
            // Missing tokens become empty strings, which later skip the live Azure lookup instead
            // of throwing.
            var namespaceName = tokens.Length > 2 ? tokens[2] : string.Empty;

            // Resolve flow monitoring configuration (specific override wins, otherwise fall back to the global EventHub config).
            var (monitoringMode, monitoringWindow, monitoringStatus, monitoringStatusIcon) =
                DescribeEventHubMonitoring(subscriptionSettings?.EventHub, namespaceName, resourceName);

            // Populate live Event Hub runtime details from Azure when configuration is available
            var status = "Active";
            // These defaults are what the form shows whenever Azure is not queried or a lookup
            // fails; status starts at "Active".
            var statusMessage = string.Empty;
            var location = string.Empty;
            var partitionCount = 0;
            long retentionPeriodInDays = 0;
            var consumerGroupsCount = 0;
            object[] consumerGroups = [];
            var createdAtString = string.Empty;
            var eventHubCreatedString = string.Empty;
            var updatedAtString = string.Empty;

            // Subscription, resource group and namespace are all required before Azure is called;
            // otherwise the model is built from settings and defaults alone.
            if (subscriptionSettings is not null && !string.IsNullOrWhiteSpace(resourceGroup) && !string.IsNullOrWhiteSpace(namespaceName)) {
                var connection = connectionFactory.CreateForSubscription(subscriptionSettings);
                // The manager uses the subscription ID from the resolved settings, not the raw
                // first token.
                var eventHubManager = new EventHubManager(connection, subscriptionSettings.SubscriptionId, resourceGroup);

                // Get Event Hub info
                try {
                    var eventHub = eventHubManager.GetEventHub(namespaceName, resourceName);
                    // A missing hub or a hub without properties leaves every default in place.
                    if (eventHub?.Properties is not null) {
                        // A null status keeps the default "Active", while the message becomes
                        // empty in that case.
                        status = eventHub.Properties.Status ?? status;
                        statusMessage = eventHub.Properties.Status ?? string.Empty;
                        location = eventHub.Location ?? string.Empty;
                        partitionCount = eventHub.Properties.PartitionCount;
                        retentionPeriodInDays = eventHub.Properties.MessageRetentionInDays;
                        // The "u" pattern with invariant culture yields text such as yyyy-MM-dd
                        // HH:mm:ssZ and does not convert the time zone.
                        createdAtString = eventHub.Properties.CreatedAt.ToString("u", System.Globalization.CultureInfo.InvariantCulture);
                        // The hub creation field mirrors Created.
                        eventHubCreatedString = createdAtString;
                        updatedAtString = eventHub.Properties.UpdatedAt.ToString("u", System.Globalization.CultureInfo.InvariantCulture);
                    }
                } catch (Exception ex) {
                    logger.LogWarning(ex, "Failed to retrieve Event Hub '{EventHubName}' in namespace '{NamespaceName}'", resourceName, namespaceName);
                }

                // Get consumer groups
                try {
                    var consumerGroupDescriptions = eventHubManager.GetConsumersGroup(namespaceName, resourceName);
                    if (consumerGroupDescriptions is not null) {
                        // Groups are sorted case-insensitively by name so the list order is stable
                        // between requests.
                        consumerGroups = consumerGroupDescriptions
                            .OrderBy(cg => cg.Name, StringComparer.OrdinalIgnoreCase)
                            .Select(cg => (object)new {
                                // "$Default" is shown as "Default";
                                // GetPartitionsRuntimeMetadataAsync maps that display name back to
                                // "$Default" before querying Azure.
                                Name = string.Equals(cg.Name, "$Default", StringComparison.OrdinalIgnoreCase) ? "Default" : cg.Name ?? string.Empty,
                                Created = cg.CreatedAt ?? string.Empty,
                                Modified = cg.UpdatedAt ?? string.Empty
                            })
                            .ToArray();
                        // The count always equals the array length and stays 0 when the
                        // consumer-group lookup fails.
                        consumerGroupsCount = consumerGroups.Length;
                    }
                } catch (Exception ex) {
                    logger.LogWarning(ex, "Failed to retrieve consumer groups for Event Hub '{EventHubName}'", resourceName);
                }
            }

            // The model is an anonymous object returned as object, so callers reach its fields by
            // property name; renaming a property changes what they receive.
            var viewModel = new {
                ResourceName = resourceName,
                Id = resourceName,
                SubStatus = namespaceName,
                ApplicationName = namespaceName,
                DiagnosticStatus = string.Empty,
                ResourceType = "Event Hub",
                IsActive = string.Equals(status, "Active", StringComparison.OrdinalIgnoreCase),
                ResourceStatus = status,
                ResourceStatusIcon = MapNamespaceStatusIcon(status),
                ResourceStatusMessage = statusMessage,
                MonitoringMode = monitoringMode,
                MonitoringFlowMonitoring = monitoringWindow,
                MonitoringStatus = monitoringStatus,
                MonitoringStatusIcon = monitoringStatusIcon,
                PortalUrl = portalLinkService.GetEventHubPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroup, namespaceName, resourceName) ?? string.Empty,
                AzureSubscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty,
                AzureSubscriptionName = subscriptionDisplayNameCache.GetCachedSubscriptionName(subscriptionSettings?.DisplayName, subscriptionSettings?.SubscriptionId),
                AzureTenantId = subscriptionSettings?.TenantId ?? string.Empty,
                AzureResourceGroup = resourceGroup,
                AzureResourceLocation = location,
                PartitionCount = partitionCount,
                RetentionPeriodInDays = retentionPeriodInDays,
                ConsumerGroupsCount = consumerGroupsCount,
                ConsumerGroups = consumerGroups,
                IsPartitionsSectionAllowed = false,
                PartitionsSectionMessage = string.Empty,
                Created = createdAtString,
                EventHubCreated = eventHubCreatedString,
                EventHubLastModified = updatedAtString,
                EventHubLastConsumptionCorrelation = string.Empty,
                ATags = new Dictionary<string, string>(),
                AdditionalFields = 0
            };

            // The task is already complete when returned.
            return Task.FromResult<object>(viewModel);
        } catch (Exception ex) {
            logger.LogError(ex, "Error getting Event Hub details view model for {ResourceName}", resourceName);
            // A bare throw keeps the original stack trace after logging.
            throw;
        }
    }

    /// <summary>
    /// Gets Namespace details view model data including contained Event Hubs for form generation
    /// </summary>
    /// <param name="resourceName">Namespace name</param>
    /// <param name="applicationName">Full application name string</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Namespace details view model data object</returns>
    public Task<object> GetNamespaceDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default) {
        logger.LogDebug("Getting Namespace details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // Only subscription and resource group come from the tokens; the namespace here is
        // resourceName.
        try {
            var (tokens, subscriptionSettings) = ParseEventHubApplicationName(applicationName);
            var subscriptionId = tokens.Length > 0 ? tokens[0] : string.Empty;
            var resourceGroup = tokens.Length > 1 ? tokens[1] : string.Empty;
            var namespaceId = resourceName;
            var namespaceStatus = string.Empty;
            // The icon starts as the success icon while the status starts empty, so a failed
            // namespace lookup shows the check icon with no status text.
            var namespaceStatusIcon = "fa-check-circle text-success";
            var namespaceStatusMessage = string.Empty;
            var location = string.Empty;
            var pricingTier = string.Empty;
            var skuCapacity = string.Empty;
            var isAutoInflateEnabled = false;
            var maximumThroughputUnits = 0;
            var kafkaEnabled = false;
            var allowedProtocols = false;
            var serviceBusEndpoint = string.Empty;
            var namespaceCreatedAt = string.Empty;
            var namespaceUpdatedAt = string.Empty;
            // Tags stay empty unless the namespace lookup returns some.
            Dictionary<string, string> namespaceTags = [];

            // Nested Event Hubs for this namespace
            var eventHubDescriptions = new List<object>();
            var eventHubsCount = 0;
            var eventHubsActiveCount = 0;

            // Unlike the hub views, only the resource group is needed besides the subscription,
            // because the namespace name is the resource itself.
            if (subscriptionSettings is not null && !string.IsNullOrWhiteSpace(resourceGroup)) {
                var connection = connectionFactory.CreateForSubscription(subscriptionSettings);
                var eventHubManager = new EventHubManager(connection, subscriptionSettings.SubscriptionId, resourceGroup);

                // Get namespace details
                try {
                    var namespaceDetails = eventHubManager.GetEventHubNamespace(resourceName);
                    if (namespaceDetails is not null) {
                        // The Id prefers the name Azure returns and falls back to the requested
                        // resourceName.
                        namespaceId = namespaceDetails.Name ?? resourceName;
                        namespaceStatus = namespaceDetails.Properties?.Status ?? string.Empty;
                        // The icon is recomputed from the fetched status; an empty status gets the
                        // muted question icon.
                        namespaceStatusIcon = MapNamespaceStatusIcon(namespaceStatus);
                        // The provisioning state serves as the status message shown next to the
                        // status.
                        namespaceStatusMessage = namespaceDetails.Properties?.ProvisioningState ?? string.Empty;
                        location = namespaceDetails.Location ?? string.Empty;
                        pricingTier = namespaceDetails.SKU?.Tier ?? string.Empty;
                        // SKU capacity is kept as a string, with empty meaning unknown.
                        skuCapacity = namespaceDetails.SKU?.Capacity ?? string.Empty;
                        isAutoInflateEnabled = namespaceDetails.Properties?.IsAutoInflateEnabled ?? false;
                        maximumThroughputUnits = namespaceDetails.Properties?.MaximumThroughputUnits ?? 0;
                        kafkaEnabled = namespaceDetails.Properties?.KafkaEnabled ?? false;
                        serviceBusEndpoint = namespaceDetails.Properties?.ServiceBusEndpoint ?? string.Empty;
                        namespaceCreatedAt = namespaceDetails.Properties?.CreatedAt ?? string.Empty;
                        namespaceUpdatedAt = namespaceDetails.Properties?.UpdatedAt ?? string.Empty;
                        // A null tag set from Azure becomes an empty dictionary so the tag
                        // projection below never meets null.
                        namespaceTags = namespaceDetails.Tags ?? new Dictionary<string, string>();
                    }
                } catch (Exception ex) {
                    logger.LogWarning(ex, "Failed to retrieve namespace details for '{NamespaceName}'", resourceName);
                }

                // Get Event Hubs within this namespace
                try {
                    // Every hub in the namespace is listed; a failure here leaves the counts at 0
                    // and the list empty.
                    var eventHubs = eventHubManager.GetEventHubs(resourceName);
                    if (eventHubs is not null) {
                        eventHubsCount = eventHubs.Count;
                        // A hub counts as active when its status equals "Active" in any letter
                        // case.
                        eventHubsActiveCount = eventHubs.Count(eh => string.Equals(eh.Properties?.Status, "Active", StringComparison.OrdinalIgnoreCase));
                        eventHubDescriptions.AddRange(eventHubs.Select(eh => (object)new {
                            // Partition count is sent as text; retention reads "7 days" for 7 and
                            // "1 day" for 1, and 0 falls into the singular branch as "0 day".
                            Name = eh.Name ?? string.Empty,
                            Status = eh.Properties?.Status ?? string.Empty,
                            PartitionCount = $"{eh.Properties?.PartitionCount ?? 0}",
                            Retention = (eh.Properties?.MessageRetentionInDays ?? 0) > 1 ? $"{eh.Properties?.MessageRetentionInDays ?? 0} days" : $"{eh.Properties?.MessageRetentionInDays ?? 0} day"
                        }
                        ));
                    }
                } catch (Exception ex) {
                    logger.LogWarning(ex, "Failed to retrieve event hubs for namespace '{NamespaceName}'", resourceName);
                }
            }

            // SkuName and PricingTier both carry the SKU tier, and ServiceBusUrl repeats
            // ServiceBusEndpoint.
            var viewModel = new {
                ResourceName = resourceName,
                Id = namespaceId,
                SubStatus = "Event Hub - Namespace",
                ApplicationName = resourceName,
                DiagnosticStatus = namespaceStatus,
                ResourceStatus = namespaceStatus,
                ResourceStatusIcon = namespaceStatusIcon,
                ResourceStatusMessage = namespaceStatusMessage,
                PortalUrl = portalLinkService.GetEventHubNamespacePortalUrl(subscriptionSettings?.SubscriptionId, resourceGroup, resourceName) ?? string.Empty,
                AzureSubscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty,
                AzureSubscriptionName = subscriptionDisplayNameCache.GetCachedSubscriptionName(subscriptionSettings?.DisplayName, subscriptionSettings?.SubscriptionId),
                AzureTenantId = subscriptionSettings?.TenantId ?? string.Empty,
                AzureResourceGroup = resourceGroup,
                AzureResourceLocation = location,
                SkuName = pricingTier,
                PricingTier = pricingTier,
                SkuCapacity = skuCapacity,
                IsAutoInflateEnabled = isAutoInflateEnabled,
                MaximumThroughputUnits = maximumThroughputUnits,
                KafkaEnabled = kafkaEnabled,
                ServiceBusEndpointsEnabled = allowedProtocols,
                ServiceBusEndpoint = serviceBusEndpoint,
                ServiceBusUrl = serviceBusEndpoint,
                DiagnosticLink = "fa-caret-up",
                NamespaceEventHubsCount = eventHubsCount,
                NamespaceEventHubsActiveCount = eventHubsActiveCount,
                EventHubs = eventHubDescriptions.ToArray(),
                NamespaceCreated = namespaceCreatedAt,
                NamespaceLastModified = namespaceUpdatedAt,
                NamespaceLastConsumptionCorrelation = string.Empty,
                ATags = namespaceTags.Select(t => (object)new {
                    // Each tag becomes an object whose Value holds the combined "key: value" text.
                    Key = t.Key,
                    Value = $"{t.Key}: {t.Value}"
                }
                ).ToArray()
            };

            return Task.FromResult<object>(viewModel);
        } catch (Exception ex) {
            logger.LogError(ex, "Error getting Namespace details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Shared by namespace and hub views; the match is exact and case-sensitive, so any other text,
    /// including empty or differently cased values, gets the muted question icon.
    /// </summary>
    private static string MapNamespaceStatusIcon(string status) {
        return status switch {
            "Active" => "fa-check-circle text-success",
            "Disabled" => "fa-ban text-danger",
            "Creating" => "fa-spinner fa-spin text-info",
            "Deleting" => "fa-trash text-warning",
            _ => "fa-question-circle text-muted"
        };
    }

    /// <summary>
    /// Resolves how an Event Hub is monitored for data flow: either via a specific override
    /// matching <paramref name="namespaceName"/> and <paramref name="eventHubName"/>, or via the
    /// subscription-wide Event Hub configuration. Returns display strings for the dashboard UI.
    /// </summary>
    public static (string mode, string flowMonitoring, string status, string statusIcon) DescribeEventHubMonitoring(EventHubConfiguration? eventHub, string namespaceName, string eventHubName) {
        // With no Event Hub section in the subscription settings every field shows "N/A".
        if (eventHub is null) {
            return ("N/A", "N/A", "N/A", "fa-minus text-muted");
        }

        // Names are compared trimmed and case-insensitively, and if several overrides match, the
        // first one in the list wins.
        SpecificEventHubConfiguration? specific = eventHub.SpecificEventHubs?.FirstOrDefault(s =>
            string.Equals(s.NamespaceName?.Trim(), namespaceName?.Trim(), StringComparison.OrdinalIgnoreCase) &&
            string.Equals(s.EventHubName?.Trim(), eventHubName?.Trim(), StringComparison.OrdinalIgnoreCase));

        // Precedence is an enabled override, then enabled global monitoring, then a disabled
        // override, then disabled global; with a disabled override of "00:05:00" and global
        // enabled at "00:10:00", the result is ("Global", "00:10:00", "Enabled", success icon).
        if (specific is not null && specific.Enabled) {
            return ("Specific", Nz(specific.FlowWarningTimeSpan), "Enabled", "fa-check-circle text-success");
        }

        if (eventHub.FlowMonitoringEnabled) {
            return ("Global", Nz(eventHub.FlowWarningTimeSpan), "Enabled", "fa-check-circle text-success");
        }

        // Specific override exists but is disabled - show its (disabled) window/status.
        if (specific is not null) {
            // Reached only when global monitoring is off, so a disabled override is shown in place
            // of the global window.
            return ("Specific", Nz(specific.FlowWarningTimeSpan), "Disabled", "fa-ban text-muted");
        }

        // Neither an enabled override nor global monitoring applies, so the global window is shown
        // as disabled.
        return ("Global", Nz(eventHub.FlowWarningTimeSpan), "Disabled", "fa-ban text-muted");

        // A blank window shows as "N/A"; any other value is trimmed, so " 00:10:00 " becomes
        // "00:10:00".
        static string Nz(string? window) => string.IsNullOrWhiteSpace(window) ? "N/A" : window.Trim();
    }

    /// <summary>
    /// Parses a full application name (tokens: subscriptionId/resourceGroup/namespace/eventHub)
    /// and resolves the matching subscription settings.
    /// </summary>
    private (string[] Tokens, SubscriptionSettings? Subscription) ParseEventHubApplicationName(string applicationName) {
        // The subscription always comes from AgentHelper against the current settings, even when
        // the raw tokens replace the parsed ones below.
        var (tokens, subscription) = AgentHelper.ParseApplicationName(applicationName, settings, createPlaceholderSubscriptionForResourceId: false);

        // ParseApplicationName may legitimately yield fewer tokens than the full path; prefer
        // the raw split when it holds more tokens (namespace drill-down scenarios).
        var rawParts = (applicationName ?? string.Empty).Split('/', StringSplitOptions.TrimEntries);
        // For "sub/rg/ns/hub" the raw split gives four trimmed parts; empty segments are kept, so
        // "sub//ns" still puts the namespace at index 2. A null name splits to a single empty
        // token.
        if (rawParts.Length > tokens.Length) {
            tokens = rawParts;
        }

        return (tokens, subscription);
    }

    /// <summary>
    /// Gets Event Hub post view model data for form generation
    /// </summary>
    /// <param name="resourceName">Event Hub name</param>
    /// <param name="applicationName">Full application name string</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Post view model data object</returns>
    public Task<object> GetPostViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default) {
        logger.LogDebug("Getting Event Hub post view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // Same parse, live lookup and rethrow pattern as the details view, with a smaller set of
        // fields.
        try {
            var (tokens, subscriptionSettings) = ParseEventHubApplicationName(applicationName);
            var subscriptionId = tokens.Length > 0 ? tokens[0] : string.Empty;
            var resourceGroup = tokens.Length > 1 ? tokens[1] : string.Empty;
            var namespaceName = tokens.Length > 2 ? tokens[2] : string.Empty;

            // Default values
            var isActive = true;
            // If Azure is not queried or the lookup fails, the form shows an active hub with empty
            // status and zero counts.
            var statusMessage = string.Empty;
            var location = string.Empty;
            var partitionCount = 0;
            long retentionDays = 0;
            object[] consumerGroups = [];
            var createdAtString = string.Empty;
            var updatedAtString = string.Empty;

            // Subscription, resource group and namespace must all be present before Azure is
            // called.
            if (subscriptionSettings is not null && !string.IsNullOrWhiteSpace(resourceGroup) && !string.IsNullOrWhiteSpace(namespaceName)) {
                var connection = connectionFactory.CreateForSubscription(subscriptionSettings);
                var eventHubManager = new EventHubManager(connection, subscriptionSettings.SubscriptionId, resourceGroup);

                // Get Event Hub info
                try {
                    var eventHub = eventHubManager.GetEventHub(namespaceName, resourceName);
                    if (eventHub?.Properties is not null) {
                        // Here a null status makes the hub inactive, whereas the details and edit
                        // views fall back to "Active".
                        isActive = string.Equals(eventHub.Properties.Status, "Active", StringComparison.OrdinalIgnoreCase);
                        statusMessage = eventHub.Properties.Status ?? string.Empty;
                        location = eventHub.Location ?? string.Empty;
                        partitionCount = eventHub.Properties.PartitionCount;
                        retentionDays = eventHub.Properties.MessageRetentionInDays;
                        createdAtString = eventHub.Properties.CreatedAt.ToString("u", System.Globalization.CultureInfo.InvariantCulture);
                        updatedAtString = eventHub.Properties.UpdatedAt.ToString("u", System.Globalization.CultureInfo.InvariantCulture);
                    }
                } catch (Exception ex) {
                    logger.LogWarning(ex, "Failed to retrieve Event Hub '{EventHubName}' in namespace '{NamespaceName}' for post view", resourceName, namespaceName);
                }

                // Get consumer groups
                try {
                    var consumerGroupDescriptions = eventHubManager.GetConsumersGroup(namespaceName, resourceName);
                    if (consumerGroupDescriptions is not null) {
                        // Sorted and renamed the same way as in the details view, without a
                        // separate count field.
                        consumerGroups = consumerGroupDescriptions
                            .OrderBy(cg => cg.Name, StringComparer.OrdinalIgnoreCase)
                            .Select(cg => (object)new {
                                Name = string.Equals(cg.Name, "$Default", StringComparison.OrdinalIgnoreCase) ? "Default" : cg.Name ?? string.Empty,
                                Created = cg.CreatedAt ?? string.Empty,
                                Modified = cg.UpdatedAt ?? string.Empty
                            })
                            .ToArray();
                    }
                } catch (Exception ex) {
                    logger.LogWarning(ex, "Failed to retrieve consumer groups for Event Hub '{EventHubName}' (post view)", resourceName);
                }
            }

            // Id here is the namespace name, whereas the details and edit views use the hub name.
            var viewModel = new {
                ResourceName = resourceName,
                Id = namespaceName,
                IsActive = isActive,
                ResourceType = "Event Hub",
                ResourceStatus = statusMessage,
                PortalUrl = portalLinkService.GetEventHubPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroup, namespaceName, resourceName) ?? string.Empty,
                AzureSubscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty,
                AzureSubscriptionName = subscriptionDisplayNameCache.GetCachedSubscriptionName(subscriptionSettings?.DisplayName, subscriptionSettings?.SubscriptionId),
                AzureTenantId = subscriptionSettings?.TenantId ?? string.Empty,
                AzureResourceGroup = resourceGroup,
                AzureResourceLocation = location,
                PartitionCount = partitionCount,
                RetentionPeriodInDays = retentionDays,
                ConsumerGroups = consumerGroups,
                Created = createdAtString,
                LastModified = updatedAtString
            };

            return Task.FromResult<object>(viewModel);
        } catch (Exception ex) {
            logger.LogError(ex, "Error getting Event Hub post view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the edit form: monitoring values come from settings, runtime fields from a
    /// best-effort Azure lookup, and only failures outside that lookup are logged and rethrown.
    /// </summary>
    public Task<object> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default) {
        logger.LogDebug("Getting Event Hub edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try {
            var (tokens, subscriptionSettings) = ParseEventHubApplicationName(applicationName);
            var resourceGroup = tokens.Length > 1 ? tokens[1] : string.Empty;
            var namespaceName = tokens.Length > 2 ? tokens[2] : string.Empty;

            // Resolve specific override (namespace/eventHub match) or fall back to the global EventHub config.
            var eventHubConfig = subscriptionSettings?.EventHub;
            // Uses the same trimmed, case-insensitive, first-match rule as
            // DescribeEventHubMonitoring.
            var specific = eventHubConfig?.SpecificEventHubs?.FirstOrDefault(s =>
                string.Equals(s.NamespaceName?.Trim(), namespaceName?.Trim(), StringComparison.OrdinalIgnoreCase) &&
                string.Equals(s.EventHubName?.Trim(), resourceName?.Trim(), StringComparison.OrdinalIgnoreCase));

            // The enabled flag comes only from a matching override; a hub covered only by global
            // monitoring opens with the box cleared.
            var flowEnabled = specific?.Enabled ?? false;
            // The window falls back from the override to the global value to "00:10:00"; for
            // example, no override with a global "00:15:00" pre-fills "00:15:00".
            var flowTimeSpan = !string.IsNullOrWhiteSpace(specific?.FlowWarningTimeSpan)
                ? specific!.FlowWarningTimeSpan
                : (!string.IsNullOrWhiteSpace(eventHubConfig?.FlowWarningTimeSpan) ? eventHubConfig!.FlowWarningTimeSpan : "00:10:00");

            // Runtime fields (status / location / ...), best-effort - a live fetch
            // failure must never block the edit view.
            var status = "Active";
            var statusMessage = string.Empty;
            var location = string.Empty;
            var partitionCount = 0;
            long retentionDays = 0;
            var createdAtString = string.Empty;
            var updatedAtString = string.Empty;

            // The live lookup needs subscription, resource group and namespace; without them the
            // form shows the defaults above.
            if (subscriptionSettings is not null && !string.IsNullOrWhiteSpace(resourceGroup) && !string.IsNullOrWhiteSpace(namespaceName)) {
                var connection = connectionFactory.CreateForSubscription(subscriptionSettings);
                var eventHubManager = new EventHubManager(connection, subscriptionSettings.SubscriptionId, resourceGroup);

                // A failed lookup only logs a warning, keeping the default "Active" status and
                // empty runtime fields.
                try {
                    var eventHub = eventHubManager.GetEventHub(namespaceName, resourceName);
                    if (eventHub?.Properties is not null) {
                        status = eventHub.Properties.Status ?? status;
                        statusMessage = eventHub.Properties.Status ?? string.Empty;
                        location = eventHub.Location ?? string.Empty;
                        partitionCount = eventHub.Properties.PartitionCount;
                        retentionDays = eventHub.Properties.MessageRetentionInDays;
                        createdAtString = eventHub.Properties.CreatedAt.ToString("u", System.Globalization.CultureInfo.InvariantCulture);
                        updatedAtString = eventHub.Properties.UpdatedAt.ToString("u", System.Globalization.CultureInfo.InvariantCulture);
                    }
                } catch (Exception ex) {
                    logger.LogWarning(ex, "Failed to retrieve Event Hub '{EventHubName}' in namespace '{NamespaceName}' for edit view", resourceName, namespaceName);
                }
            }

            // IsActive compares case-insensitively while the icon map is exact, so a status such
            // as "active" is active but gets the question icon.
            var viewModel = new {
                ResourceName = resourceName,
                Id = resourceName,
                SubStatus = namespaceName,
                ApplicationName = namespaceName,
                DiagnosticStatus = "Event Hub",
                IsActive = string.Equals(status, "Active", StringComparison.OrdinalIgnoreCase),
                ResourceStatus = status,
                ResourceStatusIcon = MapNamespaceStatusIcon(status),
                ResourceStatusMessage = statusMessage,
                PortalUrl = portalLinkService.GetEventHubPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroup, namespaceName, resourceName) ?? string.Empty,
                AzureSubscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty,
                AzureSubscriptionName = subscriptionDisplayNameCache.GetCachedSubscriptionName(subscriptionSettings?.DisplayName, subscriptionSettings?.SubscriptionId),
                AzureTenantId = subscriptionSettings?.TenantId ?? string.Empty,
                AzureResourceGroup = resourceGroup,
                AzureResourceLocation = location,
                PartitionCount = partitionCount,
                RetentionPeriodInDays = retentionDays,
                Created = createdAtString,
                LastModified = updatedAtString,

                // Data-flow monitoring fields, pre-filled from current config.
                MonitoringFlowMonitoringEnabled = flowEnabled,
                MonitoringFlowWarningTimeSpan = flowTimeSpan
            };

            return Task.FromResult<object>(viewModel);
        } catch (Exception ex) {
            logger.LogError(ex, "Error getting Event Hub edit view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Creates or updates the per-hub monitoring override in the live settings and persists it;
    /// every problem, including a failed save, comes back as a Failed result rather than an
    /// exception.
    /// </summary>
    public Task<EventHubEditResult> SaveSpecificFlowSettingsAsync(string resourceName, string applicationName, bool enabled, string flowWarningTimeSpan, CancellationToken cancellationToken = default) {
        // Parsing happens first so the log line below can name the namespace and hub.
        var (tokens, subscriptionSettings) = ParseEventHubApplicationName(applicationName);
        var namespaceName = tokens.Length > 2 ? tokens[2] : string.Empty;
        // The hub name is trimmed so that stored entries and later matches compare without stray
        // spaces.
        var eventHubName = (resourceName ?? string.Empty).Trim();

        logger.LogInformation("Saving data-flow monitoring settings for Event Hub '{NamespaceName}/{EventHubName}' (enabled={Enabled})",
            namespaceName, eventHubName, enabled);

        // Both names are required; the namespace must come from token index 2 of applicationName.
        if (string.IsNullOrWhiteSpace(namespaceName) || string.IsNullOrWhiteSpace(eventHubName)) {
            return Task.FromResult(EventHubEditResult.Failed(
                namespaceName,
                eventHubName,
                "Namespace and Event Hub name are required",
                "Unable to resolve the Event Hub namespace/name from the ApplicationName."));
        }

        // Without a configured subscription there is no settings object to hold the override.
        if (subscriptionSettings is null) {
            return Task.FromResult(EventHubEditResult.Failed(
                namespaceName,
                eventHubName,
                "Subscription not found",
                "The subscription for this Event Hub is not configured in the agent monitoring settings."));
        }

        var flowText = (flowWarningTimeSpan ?? string.Empty).Trim();
        // The text must parse with StrictTimeSpan and be greater than zero, so "00:10:00" passes
        // while "00:00:00" fails.
        if (!StrictTimeSpan.TryParse(flowText, out var flowTimeSpan) || flowTimeSpan <= TimeSpan.Zero) {
            return Task.FromResult(EventHubEditResult.Failed(
                namespaceName,
                eventHubName,
                "Invalid flow-warning TimeSpan",
                "Enter a positive TimeSpan using hours:minutes:seconds (e.g 00:10:00) or days.hours:minutes:seconds (e.g 1.02:30:00)."));
        }

        try {
            // This snapshot is the object later handed to SaveAsync, so the edit must be made on
            // objects reachable from it.
            var currentSettings = settings.CurrentValue;

            // Resolve the actual (mutable) subscription instance from the live settings set.
            var liveSubscription = AgentHelper.GetSubscriptionById(subscriptionSettings.SubscriptionId, settings);
            // The override is written to the object this lookup returns, and only currentSettings
            // is saved, so this lookup must hand back the instance held in the current settings.
            if (liveSubscription is null) {
                return Task.FromResult(EventHubEditResult.Failed(
                    namespaceName,
                    eventHubName,
                    $"No subscription found for '{subscriptionSettings.SubscriptionId}'"));
            }

            // A missing Event Hub section is created on the live subscription so the override has
            // a place to live.
            liveSubscription.EventHub ??= new EventHubConfiguration();
            var eventHubConfig = liveSubscription.EventHub;
            // A missing list is assigned back to the config before use, so an added entry is part
            // of the saved settings.
            var specificList = eventHubConfig.SpecificEventHubs ?? (eventHubConfig.SpecificEventHubs = []);

            // Stored names are trimmed before the case-insensitive match, so an entry saved with
            // extra spaces is still updated rather than duplicated.
            var specific = specificList.FirstOrDefault(s =>
                string.Equals(s.NamespaceName?.Trim(), namespaceName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(s.EventHubName?.Trim(), eventHubName, StringComparison.OrdinalIgnoreCase));

            // A new entry is appended only when none matches, so repeated saves for the same hub
            // keep updating one entry.
            if (specific is null) {
                specific = new SpecificEventHubConfiguration {
                    NamespaceName = namespaceName,
                    EventHubName = eventHubName
                };
                specificList.Add(specific);
            }

            specific.Enabled = enabled;
            // The trimmed text is stored as typed, not the parsed TimeSpan; the save that follows
            // blocks until done, so its errors land in the catch below.
            specific.FlowWarningTimeSpan = flowText;

            // Persist the updated settings.
            saveProtectedSettingsService.SaveAsync(currentSettings).GetAwaiter().GetResult();

            // The success result echoes the stored flag and window so the form can show what was
            // saved.
            return Task.FromResult(EventHubEditResult.Succeeded(
                namespaceName,
                eventHubName,
                $"Data-flow monitoring settings saved for Event Hub '{eventHubName}'",
                enabled,
                flowText));
        } catch (Exception ex) {
            logger.LogError(ex, "Error saving data-flow monitoring settings for Event Hub '{NamespaceName}/{EventHubName}'", namespaceName, eventHubName);

            // ex.Message is passed on as the detail, and the in-memory change made before the
            // failure is not undone.
            return Task.FromResult(EventHubEditResult.Failed(
                namespaceName,
                eventHubName,
                $"Failed to save settings for Event Hub '{eventHubName}'",
                ex.Message));
        }
    }
    /// <summary>
    /// Looks up configured subscriptions by ID only; returns null when none matches.
    /// </summary>
    private SubscriptionSettings? FindSubscription(string subscriptionId) {
        return AgentHelper.GetSubscriptionById(subscriptionId, settings);
    }

    /// <summary>
    /// Resolves a subscription through AgentHelper.GetSubscription using its display name.
    /// </summary>
    private SubscriptionSettings? FindSubscriptionByDisplayName(string displayName) {
        // Backwards-compatible lookup by display name (prefer GetSubscriptionById whenever possible).
        return AgentHelper.GetSubscription(displayName, settings);
    }

    /// <summary>
    /// Gets partition runtime metadata for a specific consumer group via the management API.
    /// Returns plain objects with string representations of partition properties for schema-driven rendering.
    /// </summary>
    public Task<object> GetPartitionsRuntimeMetadataAsync(string resourceName, string applicationName, string consumerGroupName, CancellationToken cancellationToken = default) {
        // A blank group name throws ArgumentException at once, unlike the Failed results used by
        // the send and details methods.
        if (string.IsNullOrWhiteSpace(consumerGroupName))
            throw new ArgumentException("consumerGroupName is required.", nameof(consumerGroupName));

        // Convert display name back to azure resource name
        var azureName = string.Equals(consumerGroupName, "Default", StringComparison.OrdinalIgnoreCase) ? "$Default" : consumerGroupName;

        // Token 2 gives the namespace and resourceName the hub; the resource group is not checked
        // for emptiness before use.
        var (tokens, subscriptionSettings) = ParseEventHubApplicationName(applicationName);
        var subscriptionId = tokens.Length > 0 ? tokens[0] : string.Empty;
        var resourceGroup = tokens.Length > 1 ? tokens[1] : string.Empty;
        var namespaceName = tokens.Length > 2 ? tokens[2] : string.Empty;
        // A missing subscription yields an empty partition list with the requested group name
        // instead of an exception.
        if (subscriptionSettings is null) {
            logger.LogWarning("No subscription found for applicationName '{ApplicationName}' in GetPartitionsRuntimeMetadata", applicationName);
            return Task.FromResult<object>(new { consumerGroup = consumerGroupName, partitions = Array.Empty<object>() });
        }
        var connection = connectionFactory.CreateForSubscription(subscriptionSettings);
        var eventHubManager = new EventHubManager(connection, subscriptionSettings.SubscriptionId, resourceGroup);

        // There is no try here, so any exception from the partition query propagates to the caller
        // unlogged.
        var partitions = eventHubManager.GetPartitions(namespaceName, resourceName, azureName);

        // Each partition is flattened into an object with camel-case property names; the raw
        // offset is kept next to its formatted form.
        var partitionObjects = partitions.Select(item => (object)new {
            // The two timestamps below use a fixed yyyy-MM-dd HH:mm:ss pattern with invariant
            // culture; the local one is converted with the server's own time zone.
            sizeInBytes = item.SizeInBytes,
            beginSequenceNumber = item.BeginSequenceNumber,
            endSequenceNumber = item.EndSequenceNumber,
            incomingBytesPerSecond = item.IncomingBytesPerSecond,
            outgoingBytesPerSecond = item.OutgoingBytesPerSecond,
            lastEnqueuedOffset = item.LastEnqueuedOffset,
            lastEnqueuedOffsetFormatted = FormatLastEnqueuedOffset(item.LastEnqueuedOffset),
            lastEnqueuedTimeUtc = item.LastEnqueuedTimeUtc.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
            lastEnqueuedTimeLocal = item.LastEnqueuedTimeUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)
        }).ToList();

        // The group name is echoed as given, so a request for "Default" returns "Default" even
        // though Azure was queried with "$Default".
        return Task.FromResult<object>(new {
            consumerGroup = consumerGroupName,
            partitions = partitionObjects
        });
    }

    /// <summary>
    /// Numeric offsets are read as milliseconds and rendered as a duration: "3723000" gives "1h 2m
    /// 3s", "90000" gives "1m 30s", and "45000" gives "45s".
    /// </summary>
    private static string FormatLastEnqueuedOffset(string? offset) {
        // Null returns an empty string, while other blank text is returned unchanged.
        if (string.IsNullOrWhiteSpace(offset))
            return offset ?? string.Empty;

        // Text that is not a whole number, such as one with a decimal point, is returned as is.
        if (!long.TryParse(offset, out var ticksUtc))
            return offset;

        var span = TimeSpan.FromMilliseconds(ticksUtc);

        // Hours come from TotalHours cut to an int, so values past a day keep adding hours: 25
        // hours, 1 minute and 1 second shows as "25h 1m 1s".
        if (span.TotalHours >= 1)
            return $"{(int)span.TotalHours}h {span.Minutes}m {span.Seconds}s";
        if (span.TotalMinutes >= 1)
            return $"{span.Minutes}m {span.Seconds}s";
        // Under a minute only whole seconds are shown, so "1500" gives "1s".
        return $"{span.Seconds}s";
    }
}
