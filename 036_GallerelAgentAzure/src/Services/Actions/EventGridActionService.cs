/*
 * Builds Event Grid topic, topic event-subscription and Azure subscription data for display pages,
 * and saves which resource groups of a configured subscription are monitored. Each read resolves a
 * configured subscription from agent settings, opens an API connection for it through the
 * connection factory, and queries Azure through EventGridManager or SubscriptionsManager. Inside
 * the view-model builders, failed Azure lookups are logged as warnings and leave default values,
 * so a page object is still returned; only errors outside those inner blocks are logged and
 * rethrown. GetDetailsAsync and the save method instead report every failure as a result object.
 * The subscription view model refreshes the shared display-name cache, which all three view models
 * read.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service for handling Event Grid Action operations
/// </summary>
public class EventGridActionService : IEventGridActionService
{
    /// <summary>
    /// Receives information, debug, warning and error entries; exceptions caught in each public
    /// method are logged here before being turned into results or rethrown.
    /// </summary>
    private readonly ILogger<EventGridActionService> _logger;
    /// <summary>
    /// Creates an API connection for a configured subscription; each Azure query in this class
    /// builds a new connection and manager rather than keeping one across calls.
    /// </summary>
    private readonly IAzureApiConnectionFactory _connectionFactory;
    /// <summary>
    /// Passed to AgentHelper for subscription lookups; its CurrentValue is the settings object the
    /// save method persists.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    /// <summary>
    /// In this class it is written only in GetSubscriptionDetailsViewModelAsync after a successful
    /// fetch from Azure, and read by every view model to pick the shown subscription name.
    /// </summary>
    private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
    /// <summary>
    /// Supplies the portal link for topic and topic-subscription pages; the subscription page
    /// builds its link inline instead.
    /// </summary>
    private readonly IAzurePortalLinkService _portalLinkService;
    /// <summary>
    /// Persists the settings object after the monitored resource groups change.
    /// </summary>
    private readonly ISaveProtectedSettingsService _saveProtectedSettingsService;

    /// <summary>
    /// Only stores the injected services; no Azure call or settings read happens until a method is
    /// invoked.
    /// </summary>
    public EventGridActionService(
        ILogger<EventGridActionService> logger,
        IAzureApiConnectionFactory connectionFactory,
        IOptionsMonitor<AgentSettingsModel> settings,
        ISubscriptionDisplayNameCache subscriptionDisplayNameCache,
        IAzurePortalLinkService portalLinkService,
        ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        _logger = logger;
        _connectionFactory = connectionFactory;
        _settings = settings;
        _subscriptionDisplayNameCache = subscriptionDisplayNameCache;
        _portalLinkService = portalLinkService;
        _saveProtectedSettingsService = saveProtectedSettingsService;
    }

    /// <summary>
    /// Looks up one topic and returns its core properties. Inputs are checked in the order topic,
    /// subscription ID, resource group, and then the subscription must exist in configuration; the
    /// first failing check decides the message. The work runs synchronously, and every outcome,
    /// including exceptions from Azure, comes back as a completed task holding a Succeeded or
    /// Failed result.
    /// </summary>
    public Task<EventGridDetailsResult> GetDetailsAsync(string topicName, string subscriptionId, string resourceGroupName, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Getting details for Event Grid Topic '{TopicName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})", topicName, subscriptionId, resourceGroupName);

        // Validation
        if (string.IsNullOrWhiteSpace(topicName))
            return Task.FromResult(EventGridDetailsResult.Failed(topicName ?? string.Empty, "Topic name is required", "The topicName parameter cannot be null or empty."));

        // From here topicName is known to be non-blank, so later failures use it directly; only
        // the first check needs the empty fallback because the value may be null.
        if (string.IsNullOrWhiteSpace(subscriptionId))
            return Task.FromResult(EventGridDetailsResult.Failed(topicName, "Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));

        if (string.IsNullOrWhiteSpace(resourceGroupName))
            return Task.FromResult(EventGridDetailsResult.Failed(topicName, "Resource group name is required", "The resourceGroupName parameter cannot be null or empty."));

        // Resolves by subscription ID, not display name; an ID absent from settings fails here
        // without any Azure call.
        var targetSubscription = FindSubscription(subscriptionId);
        if (targetSubscription is null)
            return Task.FromResult(EventGridDetailsResult.Failed(topicName, $"Subscription '{subscriptionId}' not found in configuration"));

        try
        {
            // The manager is scoped to the configured subscription's ID and the given resource
            // group, so the topic is searched only inside that group.
            var apiConnection = _connectionFactory.CreateForSubscription(targetSubscription);
            var eventGridManager = new EventGridManager(apiConnection, targetSubscription.SubscriptionId, resourceGroupName);

            // A null topic is reported as not found; exceptions from the lookup go to the catch
            // below instead.
            var topic = eventGridManager.GetTopic(topicName);
            if (topic is null)
                return Task.FromResult(EventGridDetailsResult.Failed(topicName, $"Event Grid Topic '{topicName}' not found"));

            // When Properties is null, endpoint, schema, state and network access are passed as
            // null rather than empty strings; location and tags are passed as Azure returned them.
            return Task.FromResult(EventGridDetailsResult.Succeeded(
                topicName: topicName,
                message: $"Successfully retrieved Event Grid Topic '{topicName}'",
                endpoint: topic.Properties?.Endpoint,
                inputSchema: topic.Properties?.InputSchema,
                provisioningState: topic.Properties?.ProvisioningState,
                publicNetworkAccess: topic.Properties?.PublicNetworkAccess,
                location: topic.Location,
                tags: topic.Tags));
        }
        catch (Exception ex)
        {
            // This catch covers connection creation, manager construction and the lookup, and puts
            // the exception message in the result's detail field.
            _logger.LogError(ex, "Error getting details for Event Grid Topic '{TopicName}'", topicName);
            return Task.FromResult(EventGridDetailsResult.Failed(topicName, $"Failed to get details for Event Grid Topic '{topicName}'", ex.Message));
        }
    }

    /// <summary>
    /// Builds an anonymous object for the topic details page. AgentHelper splits the application
    /// name into components, the second of which is taken as the resource group, and also yields
    /// the configured subscription. Topic properties and event subscriptions are fetched in two
    /// separate try blocks, so one can fail while the other still fills in its fields. With no
    /// matching subscription, no Azure call is made and the page shows only defaults.
    /// </summary>
    public Task<object> GetTopicDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting Event Grid Topic details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            var (components, subscription) = AgentHelper.ParseApplicationName(applicationName, _settings);
            var subscriptionDisplayName = components.Length > 0 ? components[0] : string.Empty;
            // Missing components become empty strings instead of throwing, so a short application
            // name still yields a page, with an empty resource group handed to the manager.
            var resourceGroupName = components.Length > 1 ? components[1] : string.Empty;

            // Defaults shown when the subscription is unknown or the topic cannot be read; the
            // icon changes only when topic properties are present.
            var stateIcon = "fa-bolt";
            var provisioningState = string.Empty;
            var endpoint = string.Empty;
            var inputSchema = string.Empty;
            var publicNetworkAccess = string.Empty;
            var location = string.Empty;
            var state = string.Empty;
            var tagsMonitored = string.Empty;
            var tagsPlatform = string.Empty;
            var numberOfEventSubscriptions = 0;
            var eventSubscriptions = new object[] { };
            var monitoredTags = new Dictionary<string, string>();

            if (subscription is not null)
            {
                // Connection creation and manager construction sit outside the inner try blocks,
                // so their exceptions reach the outer catch and are rethrown rather than
                // downgraded to warnings.
                var apiConnection = _connectionFactory.CreateForSubscription(subscription);
                var eventGridManager = new EventGridManager(apiConnection, subscription.SubscriptionId, resourceGroupName);

                try
                {
                    var topic = eventGridManager.GetTopic(resourceName);
                    if (topic is not null)
                    {
                        location = topic.Location ?? string.Empty;
                        monitoredTags = topic.Tags ?? new Dictionary<string, string>();

                        if (topic.Properties is not null)
                        {
                            endpoint = topic.Properties.Endpoint ?? string.Empty;
                            inputSchema = topic.Properties.InputSchema ?? string.Empty;
                            publicNetworkAccess = topic.Properties.PublicNetworkAccess ?? string.Empty;
                            // The provisioning state fills both State and ProvisioningState on the
                            // page and selects the icon; for example Updating gives a spinning
                            // icon and an unlisted state keeps the bolt.
                            state = topic.Properties.ProvisioningState ?? string.Empty;
                            provisioningState = state;
                            stateIcon = MapProvisioningStateIcon(state);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch Event Grid Topic '{TopicName}'", resourceName);
                }
                // Event subscriptions are fetched even when the topic lookup failed or returned
                // null, because this block does not depend on the topic result.
                try
                {
                    var topicSubscriptions = eventGridManager.GetEventSubscriptions(resourceName);
                    if (topicSubscriptions is not null)
                    {
                        // The count is taken from the list as returned, so it equals the number of
                        // rows in eventSubscriptions.
                        numberOfEventSubscriptions = topicSubscriptions.Count;
                        eventSubscriptions = topicSubscriptions.Select(s =>
                        {
                            // Any missing level of Properties or Filter collapses to an empty
                            // string, so every row carries strings for prefix and suffix.
                            var prefix = s.Properties?.Filter?.SubjectBeginsWith ?? string.Empty;
                            var suffix = s.Properties?.Filter?.SubjectEndsWith ?? string.Empty;
                            // A filter counts as configured when either prefix or suffix is
                            // non-empty; for example an empty prefix with suffix .jpg gives true.
                            var hasFilter = !string.IsNullOrEmpty(prefix) || !string.IsNullOrEmpty(suffix);
                            // The case-sensitivity flag is held as text, so only true in any
                            // letter case gives true; null or any other text gives false.
                            var isCaseSensitive = string.Equals(s.Properties?.Filter?.IsSubjectCaseSensitive, "true", StringComparison.OrdinalIgnoreCase);
                            var includedEventTypes = s.Properties?.Filter?.IncludedEventTypes;
                            // Joins event types with commas and no spaces, for example A, B and C
                            // give A,B,C. Aggregate would throw on an empty list, which the Count
                            // pattern rules out, and a null list gives an empty string.
                            var eventTypesStr = includedEventTypes is { Count: > 0 }
                                ? includedEventTypes.Aggregate((a, b) => a + "," + b)
                                : string.Empty;
                            // Dead-letter type and container are read only when a destination
                            // object exists; otherwise both stay empty.
                            var hasDeadLetter = s.Properties?.DeadLetterDestination is not null;

                            // Each row is cast to object so the array can hold anonymous
                            // instances. Checkbox fields hold Checked or a single space, both
                            // endpoint fields take the destination endpoint type, and retry values
                            // fall back to 0 when no retry policy exists.
                            return (object)new
                            {
                                name = s.Name ?? string.Empty,
                                endpointType = s.Properties?.Destination?.EndpointType ?? string.Empty,
                                endpointCategory = s.Properties?.Destination?.EndpointType ?? string.Empty,
                                filterPrefix = prefix,
                                filterSuffix = suffix,
                                isFilteringConfigured = hasFilter,
                                isFilteringCheckBox = hasFilter ? "Checked" : " ",
                                isCaseSensitive,
                                isCaseSensitiveCheckBox = isCaseSensitive ? "Checked" : " ",
                                includedEventTypes = eventTypesStr,
                                hasDeadLetter,
                                deadLetterCheckBox = hasDeadLetter ? "Checked" : " ",
                                deadLetterType = hasDeadLetter ? s.Properties?.DeadLetterDestination?.EndpointType ?? string.Empty : string.Empty,
                                deadLetterContainer = hasDeadLetter ? s.Properties?.DeadLetterDestination?.Properties?.BlobContainerName ?? string.Empty : string.Empty,
                                maxRetryAttempts = s.Properties?.RetryPolicy?.MaxDeliveryAttempts ?? 0,
                                eventTtlMinutes = s.Properties?.RetryPolicy?.EventTimeToLiveInMinutes ?? 0,
                                status = s.Properties?.ProvisioningState ?? string.Empty
                            };
                        }).ToArray();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch Event Grid subscriptions for '{TopicName}'", resourceName);
                }
            }

            // The portal link and cached display name are requested even when subscription is
            // null, with null IDs passed through; the link falls back to empty. Each tag becomes a
            // Key plus a Value such as env: prod for key env and value prod.
            return Task.FromResult<object>(new
            {
                SelectedResource = resourceName,
                IndexPageBreadCrumbMenu = "Event Grid Topic",
                AzurePortalUrlToThisResource = _portalLinkService.GetEventGridTopicPortalUrl(
                    subscription?.SubscriptionId, resourceGroupName, resourceName) ?? string.Empty,
                StateIcon = stateIcon,
                ProvisioningState = provisioningState,
                Name = resourceName,
                UrlSubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = resourceGroupName,
                Location = location,
                State = state,
                InputSchema = inputSchema,
                NumberOfEventSubscriptions = numberOfEventSubscriptions,
                PublicNetworkAccess = publicNetworkAccess,
                TagsMonitored = tagsMonitored,
                TagsPlatform = tagsPlatform,
                Endpoint = endpoint,
                EventSubscriptions = eventSubscriptions,
                Tags = monitoredTags.Select(t => (object)new { Key = t.Key, Value = t.Key + ": " + t.Value }).ToArray(),
                TagsMonitoredDetails = string.Empty
            });
        }
        catch (Exception ex)
        {
            // Because the method is not async, this rethrow reaches the caller at the call itself
            // rather than through a faulted task.
            _logger.LogError(ex, "Error getting Event Grid Topic details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the page object for an Azure subscription. The configured subscription is found by
    /// display name, trying applicationName first and resourceName second. When found, its details
    /// are fetched from Azure, the display-name cache is refreshed with the name Azure reports, and
    /// its resource groups are merged with the configured ones. Azure failures leave defaults and
    /// the key icon; only errors outside the inner blocks are rethrown.
    /// </summary>
    public Task<object> GetSubscriptionDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting Subscription details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            // For example, if applicationName matches no configured display name but resourceName
            // does, the second lookup supplies the subscription.
            var subscription = FindSubscriptionByDisplayName(applicationName) ?? FindSubscriptionByDisplayName(resourceName);
            var subscriptionId = subscription?.SubscriptionId;

            // The portal link is built directly from the ID and stays empty when no subscription
            // matched.
            var azurePortalUrl = !string.IsNullOrWhiteSpace(subscriptionId)
                ? $"https://portal.azure.com/#resource/subscriptions/{subscriptionId}/"
                : string.Empty;

            var state = string.Empty;
            var authorizationSource = string.Empty;
            var geoLocation = string.Empty;
            var quotaId = string.Empty;
            var spendingLimit = string.Empty;
            var stateIcon = "fa-key";

            if (subscription is not null)
            {
                try
                {
                    var apiConnection = _connectionFactory.CreateForSubscription(subscription);
                    var manager = new SubscriptionsManager(apiConnection);
                    // Any exception from this fetch, or from reading its fields below, is caught
                    // by the inner catch, so the page keeps default state, policies and icon.
                    var fetchedSubscription = manager.GetSubscription(subscription.SubscriptionId);

                    // Update the subscription name cache with the real display name from Azure
                    _subscriptionDisplayNameCache.CacheSubscriptionName(
                        subscription.DisplayName,
                        subscription.SubscriptionId,
                        fetchedSubscription.DisplayName);

                    state = fetchedSubscription.State ?? string.Empty;
                    authorizationSource = fetchedSubscription.AuthorizationSource ?? string.Empty;
                    // For example PastDue gives a warning circle, while a state not listed in the
                    // map keeps the key icon.
                    stateIcon = MapSubscriptionStateIcon(state);

                    // Policies may be absent, in which case location placement, quota and spending
                    // limit stay empty.
                    if (fetchedSubscription.SubscriptionPolicies is not null)
                    {
                        geoLocation = fetchedSubscription.SubscriptionPolicies.LocationPlacementId ?? string.Empty;
                        quotaId = fetchedSubscription.SubscriptionPolicies.QuotaId ?? string.Empty;
                        spendingLimit = fetchedSubscription.SubscriptionPolicies.SpendingLimit ?? string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch Subscription '{SubscriptionId}' from Azure", subscriptionId);
                }
            }

            // Runs after the details fetch and independently of it, so resource groups can still
            // be listed when that fetch failed.
            var resourceGroups = BuildResourceGroupsList(subscription);

            // The selected resource and breadcrumb prefer the configured display name over the
            // requested name. NumberOfEventGridTopics is set to the number of resource-group rows,
            // which includes rows for groups missing from Azure.
            return Task.FromResult<object>(new
            {
                SelectedResource = subscription?.DisplayName ?? resourceName,
                IndexPageBreadCrumbMenu = subscription?.DisplayName ?? resourceName,
                ResourceType = "Azure Subscription",
                AzurePortalUrlToThisResource = azurePortalUrl,
                StateIcon = stateIcon,
                ProvisioningState = state,
                IaCColor = "DESC",
                IaCIcon = "fa-sort-down",
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                UrlSubscriptionId = subscriptionId ?? string.Empty,
                TenantId = subscription?.TenantId ?? string.Empty,
                AuthorizationSource = authorizationSource,
                ManagedBy = new
                {
                    GeoLocation = geoLocation,
                    QuotaId = quotaId,
                    SpendingLimit = spendingLimit
                },
                ResourceGroups = resourceGroups,
                NumberOfEventGridTopics = resourceGroups.Length
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Subscription details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the page object for one event subscription on a topic. The application name
    /// components supply the resource group (second) and topic name (third), while resourceName
    /// names the event subscription. Topic properties load first; the topic's subscription list is
    /// then searched by name ignoring case, and a match overrides the provisioning state and fills
    /// the filter, dead-letter and retry fields. Without a configured subscription or a topic name,
    /// no Azure call is made.
    /// </summary>
    public Task<object> GetTopicSubscriptionDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting Event Grid Topic Subscription details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            var (components, subscription) = AgentHelper.ParseApplicationName(applicationName, _settings);
            var subscriptionDisplayName = components.Length > 0 ? components[0] : string.Empty;
            var resourceGroupName = components.Length > 1 ? components[1] : string.Empty;
            var topicName = components.Length > 2 ? components[2] : string.Empty;

            var provisioningState = string.Empty;
            var endpoint = string.Empty;
            var inputSchema = string.Empty;
            var publicNetworkAccess = string.Empty;
            var location = string.Empty;
            var subjectPrefix = string.Empty;
            var subjectSuffix = string.Empty;
            var hasFilter = false;
            var isCaseSensitive = false;
            var hasDeadLetter = false;
            var deadLetterType = string.Empty;
            var deadLetterContainer = string.Empty;
            var maxRetryAttempts = 0;
            var eventTtlMinutes = 0;
            var monitoredTags = new List<object>();
            var subscriptionFound = false;
            var subscriptionDetails = (object?)null;

            // A blank topic name skips every Azure call, leaving all fields at their defaults and
            // SubscriptionDetails null.
            if (subscription is not null && !string.IsNullOrWhiteSpace(topicName))
            {
                var apiConnection = _connectionFactory.CreateForSubscription(subscription);
                var eventGridManager = new EventGridManager(apiConnection, subscription.SubscriptionId, resourceGroupName);

                try
                {
                    var topic = eventGridManager.GetTopic(topicName);
                    if (topic is not null)
                    {
                        location = topic.Location ?? string.Empty;

                        if (topic.Tags is not null)
                        {
                            // Tags are projected straight into the Key and Value rows the page
                            // uses, for example env: prod.
                            monitoredTags = topic.Tags.Select(t => (object)new { Key = t.Key, Value = t.Key + ": " + t.Value }).ToList();
                        }

                        if (topic.Properties is not null)
                        {
                            endpoint = topic.Properties.Endpoint ?? string.Empty;
                            inputSchema = topic.Properties.InputSchema ?? string.Empty;
                            publicNetworkAccess = topic.Properties.PublicNetworkAccess ?? string.Empty;
                            provisioningState = topic.Properties.ProvisioningState ?? string.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch Event Grid Topic '{TopicName}'", topicName);
                }

                try
                {
                    var topicSubscriptions = eventGridManager.GetEventSubscriptions(topicName);
                    // Takes the first name match ignoring case; a null list or no match leaves
                    // subscriptionFound false.
                    var matched = topicSubscriptions?.FirstOrDefault(s => string.Equals(s.Name, resourceName, StringComparison.OrdinalIgnoreCase));

                    // A match whose Properties is null is handled the same as no match.
                    if (matched?.Properties is not null)
                    {
                        subscriptionFound = true;
                        // The event subscription's own state replaces the topic state when
                        // present; for example topic Succeeded with subscription Creating shows
                        // Creating, while a null subscription state keeps Succeeded.
                        provisioningState = matched.Properties.ProvisioningState ?? provisioningState;

                        if (matched.Properties.Filter is not null)
                        {
                            // Here a whitespace-only prefix or suffix does not count as a filter,
                            // though the raw value is still copied into the prefix or suffix
                            // field.
                            var hasPrefix = !string.IsNullOrWhiteSpace(matched.Properties.Filter.SubjectBeginsWith);
                            var hasSuffix = !string.IsNullOrWhiteSpace(matched.Properties.Filter.SubjectEndsWith);
                            hasFilter = hasPrefix || hasSuffix;
                            subjectPrefix = matched.Properties.Filter.SubjectBeginsWith ?? string.Empty;
                            subjectSuffix = matched.Properties.Filter.SubjectEndsWith ?? string.Empty;
                            isCaseSensitive = string.Equals(matched.Properties.Filter.IsSubjectCaseSensitive, "true", StringComparison.OrdinalIgnoreCase);
                        }

                        // The presence of the destination object alone marks dead-lettering as
                        // configured, even if its type and container are empty.
                        if (matched.Properties.DeadLetterDestination is not null)
                        {
                            hasDeadLetter = true;
                            deadLetterType = matched.Properties.DeadLetterDestination.EndpointType ?? string.Empty;
                            deadLetterContainer = matched.Properties.DeadLetterDestination.Properties?.BlobContainerName ?? string.Empty;
                        }

                        if (matched.Properties.RetryPolicy is not null)
                        {
                            // Retry values are read directly and stay 0 when there is no retry
                            // policy.
                            maxRetryAttempts = matched.Properties.RetryPolicy.MaxDeliveryAttempts;
                            eventTtlMinutes = matched.Properties.RetryPolicy.EventTimeToLiveInMinutes;
                        }

                        // Same comma join as the topic page, for example A and B give A,B.
                        var includedEventTypes = matched.Properties.Filter?.IncludedEventTypes;
                        var eventTypesStr = includedEventTypes is { Count: > 0 }
                            ? includedEventTypes.Aggregate((a, b) => a + "," + b)
                            : string.Empty;

                        // endpointUrl comes from the destination's resource ID; the other fields
                        // gather the values read above into one object for the page.
                        subscriptionDetails = new
                        {
                            name = matched.Name ?? string.Empty,
                            endpointType = matched.Properties.Destination?.EndpointType ?? string.Empty,
                            endpointUrl = matched.Properties.Destination?.Properties?.ResourceId ?? string.Empty,
                            status = matched.Properties.ProvisioningState ?? string.Empty,
                            filterPrefix = subjectPrefix,
                            filterSuffix = subjectSuffix,
                            isFilteringConfigured = hasFilter,
                            isFilteringCheckBox = hasFilter ? "Checked" : " ",
                            isCaseSensitive,
                            isCaseSensitiveCheckBox = isCaseSensitive ? "Checked" : " ",
                            includedEventTypes = eventTypesStr,
                            hasDeadLetter,
                            deadLetterCheckBox = hasDeadLetter ? "Checked" : " ",
                            deadLetterType,
                            deadLetterContainer,
                            maxRetryAttempts,
                            eventTtlMinutes
                        };
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to fetch Event Grid subscriptions for '{TopicName}'", topicName);
                }
            }

            // The portal link points at the topic rather than the event subscription, Name is the
            // topic name, and SelectedResource is the event subscription name. The filter and
            // dead-letter flags appear again at top level with lowercase checked markers.
            return Task.FromResult<object>(new
            {
                SelectedResource = resourceName,
                IndexPageBreadCrumbMenu = "Event Grid Topic Subscription",
                AzurePortalUrlToThisResource = _portalLinkService.GetEventGridTopicPortalUrl(
                    subscription?.SubscriptionId, resourceGroupName, topicName) ?? string.Empty,
                UrlSubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = resourceGroupName,
                Name = topicName,
                Location = location,
                ProvisioningState = provisioningState,
                PublicNetworkAccess = publicNetworkAccess,
                InputSchema = inputSchema,
                Endpoint = endpoint,
                Tags = monitoredTags,
                SubscriptionDetails = subscriptionFound ? subscriptionDetails : null,
                TagsMonitored = hasFilter,
                TagsMonitoredChecked = hasFilter ? "checked" : string.Empty,
                SubjectPrefix = subjectPrefix,
                SubjectSuffix = subjectSuffix,
                SubjectCaseSensitive = isCaseSensitive ? "checked" : string.Empty,
                DeadLetterConfigured = hasDeadLetter,
                DeadLetterConfiguredChecked = hasDeadLetter ? "checked" : string.Empty,
                DeadLetterType = deadLetterType,
                DeadLetterContainer = deadLetterContainer,
                MaxRetryAttempts = maxRetryAttempts,
                EventTtlMinutes = eventTtlMinutes
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Event Grid Topic Subscription details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Reads a JSON body with SubscriptionId and a ResourceGroupNames array, marks each configured
    /// resource group enabled exactly when its name is in the list, appends unknown names as new
    /// enabled entries, then saves the settings. Every failure, including exceptions, returns a
    /// Failed result rather than throwing.
    /// </summary>
    public async Task<ResourceGroupDetailsResult> SaveMonitoredResourceGroupsAsync(string? formData = null, CancellationToken cancellationToken = default)
    {
        try
        {
            var formValues = new List<string>();
            var subscriptionId = string.Empty;

            // Null or blank form data skips parsing and then fails on the missing subscription ID.
            if (!string.IsNullOrWhiteSpace(formData))
            {
                try
                {
                    // Invalid JSON is caught as JsonException below and also ends in the
                    // missing-ID failure; a non-string value in either property throws a different
                    // exception, which only the outer catch turns into a failure.
                    using var doc = JsonDocument.Parse(formData);

                    if (doc.RootElement.TryGetProperty("SubscriptionId", out var subIdElement))
                    {
                        subscriptionId = subIdElement.GetString() ?? string.Empty;
                    }

                    if (doc.RootElement.TryGetProperty("ResourceGroupNames", out var rgArray) &&
                        rgArray.ValueKind == JsonValueKind.Array)
                    {
                        // Null and blank entries are dropped; a name repeated in any case cannot
                        // create two settings entries because of the existence check below.
                        foreach (var element in rgArray.EnumerateArray())
                        {
                            var value = element.GetString();
                            if (!string.IsNullOrWhiteSpace(value))
                                formValues.Add(value);
                        }
                    }
                }
                catch (JsonException ex)
                {
                    _logger.LogWarning(ex, "Failed to parse form data JSON for SaveMonitoredResourceGroups");
                }
            }

            _logger.LogInformation("Saving monitored resource groups for subscription '{SubscriptionId}'", subscriptionId);

            // The ID check comes before the list check, so a body lacking both reports the missing
            // ID.
            if (string.IsNullOrWhiteSpace(subscriptionId))
                return ResourceGroupDetailsResult.Failed(string.Empty, "Subscription ID is required");

            if (formValues.Count == 0)
                return ResourceGroupDetailsResult.Failed(string.Empty, "There must be at least one resource group selected to monitor");

            var settings = _settings.CurrentValue;
            // The resource group changes below are made on the subscription object returned by
            // this lookup.
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);
            if (subscription is null)
                return ResourceGroupDetailsResult.Failed(string.Empty, $"Subscription '{subscriptionId}' not found in configuration");

            // Update Enabled status for existing resource groups
            foreach (var rg in subscription.ResourceGroups)
            {
                // Example: configured rg1 and rg2, form RG2 and rg3; rg1 becomes disabled and rg2
                // enabled, with names compared ignoring case. Entries are only disabled, never
                // removed.
                rg.Enabled = formValues.Any(n => string.Equals(n, rg.Name, StringComparison.OrdinalIgnoreCase));
            }

            // Add new resource groups submitted in the form that don't already exist
            foreach (var name in formValues)
            {
                // Continuing the example, rg3 is not configured, so it is appended as enabled with
                // no description, keeping the spelling from the form.
                if (!subscription.ResourceGroups.Any(rg => string.Equals(rg.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    subscription.ResourceGroups.Add(new ResourceGroupSettings { Name = name, Enabled = true });
                }
            }

            // Saves the settings object read at the start of the method.
            await _saveProtectedSettingsService.SaveAsync(settings);

            return ResourceGroupDetailsResult.Succeeded(
                resourceGroupName: string.Empty,
                message: $"Monitored resource groups saved for subscription '{subscription.DisplayName}'");
        }
        catch (Exception ex)
        {
            // Covers save failures and non-string JSON values alike, returning the exception
            // message as the detail.
            _logger.LogError(ex, "Error saving monitored resource groups");
            return ResourceGroupDetailsResult.Failed(string.Empty, "Failed to save monitored resource groups", ex.Message);
        }
    }

    /// <summary>
    /// Lookup by subscription ID through AgentHelper with the settings monitor; null when not
    /// configured.
    /// </summary>
    private SubscriptionSettings? FindSubscription(string subscriptionId)
    {
        return AgentHelper.GetSubscriptionById(subscriptionId, _settings);
    }

    /// <summary>
    /// Lookup by subscription display name through AgentHelper with the settings monitor; null when
    /// not configured.
    /// </summary>
    private SubscriptionSettings? FindSubscriptionByDisplayName(string displayName)
    {
        return AgentHelper.GetSubscription(displayName, _settings);
    }

    /// <summary>
    /// Produces the resource-group rows for the subscription page: one row per group Azure returns,
    /// marked monitored if a configured entry with the same name is enabled, followed by one row
    /// per configured group Azure did not return. Example: Azure returns rg1 and rg3, configuration
    /// holds enabled rg1 and rg2; rows are rg1 monitored, rg3 not monitored, then rg2 flagged
    /// missing.
    /// </summary>
    private object[] BuildResourceGroupsList(SubscriptionSettings? subscription)
    {
        // No subscription means no rows, so the page's count is zero.
        if (subscription is null)
            return [];

        // Fetch all resource groups from Azure Management API
        var azureRgs = new List<Gallerel.Libraries.Azure.Models.Subscriptions.ResourceGroup>();
        // A failed fetch leaves the Azure list empty, so every configured group is then shown as
        // missing.
        try
        {
            var apiConnection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new SubscriptionsManager(apiConnection);
            azureRgs = manager.GetResourceGroups(subscription.SubscriptionId);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to fetch resource groups for subscription '{SubscriptionId}'", subscription.SubscriptionId);
        }

        // Track the resource group names returned by Azure
        var result = new List<object>();
        // Case-insensitive so that a configured name differing only in case from an Azure name is
        // not listed a second time.
        var addedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var azureRg in azureRgs)
        {
            var rgName = azureRg.Name ?? string.Empty;
            // Names are recorded so the second pass can skip them; a null Azure name is recorded
            // as empty.
            addedNames.Add(rgName);

            var configuredRg = subscription.ResourceGroups.FirstOrDefault(r =>
                string.Equals(r.Name, rgName, StringComparison.OrdinalIgnoreCase));

            // A group present in Azure but absent from configuration shows as not monitored.
            var isEnabled = configuredRg?.Enabled ?? false;

            result.Add(new
            {
                Name = rgName,
                Location = azureRg.Location ?? string.Empty,
                Monitored = isEnabled,
                Missing = false,
                Description = configuredRg?.Description ?? string.Empty,
                RowClass = "bg-success",
                MonitoredChecked = isEnabled ? "checked" : string.Empty,
                Scope = "This Resource Groups exist and is accessible",
                StatusIcon = "fa-check"
            });
        }

        // Add configured resource groups that no longer exist in Azure
        foreach (var configuredRg in subscription.ResourceGroups)
        {
            // Configured groups that Azure did not return get a missing row that keeps their
            // enabled flag and has no location.
            if (!addedNames.Contains(configuredRg.Name))
            {
                result.Add(new
                {
                    Name = configuredRg.Name,
                    Location = string.Empty,
                    Monitored = configuredRg.Enabled,
                    Missing = true,
                    Description = configuredRg.Description ?? string.Empty,
                    RowClass = "bg-light",
                    MonitoredChecked = configuredRg.Enabled ? "checked" : string.Empty,
                    Scope = "This Resource Group does not exist in the Azure Subscription. Either it was removed, or the current App Registration (Client Id) has insufficient access rights",
                    StatusIcon = "fa-times-circle text-danger"
                });
            }
        }

        // Spreads the list into a new array for the caller.
        return [.. result];
    }

    /// <summary>
    /// Maps the subscription state text to icon classes by exact, case-sensitive match; for example
    /// enabled in lowercase falls to the default key icon, the same one shown before any fetch.
    /// </summary>
    private static string MapSubscriptionStateIcon(string state)
    {
        return state switch
        {
            "Enabled" => "fa-check-circle text-success",
            "Warned" => "fa-exclamation-triangle text-warning",
            "PastDue" => "fa-exclamation-circle text-warning",
            "Disabled" => "fa-times-circle text-danger",
            "Deleted" => "fa-trash text-danger",
            _ => "fa-key"
        };
    }

    /// <summary>
    /// Maps a provisioning state to icon classes: success for Succeeded, danger for Failed or
    /// Canceled, a spinner for in-progress states, and otherwise the bolt icon the topic page
    /// starts with.
    /// </summary>
    private static string MapProvisioningStateIcon(string state)
    {
        return state switch
        {
            "Succeeded" => "fa-check-circle text-success",
            "Failed" or "Canceled" => "fa-times-circle text-danger",
            "Creating" or "Updating" or "Deleting" => "fa-spinner fa-spin text-info",
            _ => "fa-bolt"
        };
    }
}
