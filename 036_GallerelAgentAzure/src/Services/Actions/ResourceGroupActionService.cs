/*
 * Serves resource group actions for the agent: reading a group's details from Azure, building a
 * display model for it, and storing a per-group description in the agent's protected settings.
 * Subscriptions are resolved from the configuration held by the options monitor. GetDetailsAsync
 * resolves by ID through AgentHelper, while the other methods resolve by display name or ID
 * through FindSubscriptionByName. A connection for that subscription then feeds a
 * SubscriptionsManager. Azure lookups run synchronously and are wrapped in completed tasks; only
 * the description save awaits anything. Most failures become Failed results, while the view model
 * degrades field by field and rethrows only errors outside its inner handlers.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Azure.Services.Actions
{
    /// <summary>
    /// Retrieves resource group details and manages resource group descriptions.
    /// </summary>
    public class ResourceGroupActionService : IResourceGroupActionService
    {
        private readonly ILogger<ResourceGroupActionService> _logger;
        private readonly IAzureApiConnectionFactory _connectionFactory;
        /// <summary>
        /// Read through CurrentValue at each use, so lookups see the latest reloaded configuration
        /// rather than a snapshot taken at construction.
        /// </summary>
        private readonly IOptionsMonitor<AgentSettingsModel> _settings;
        private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
        private readonly IAzurePortalLinkService _portalLinkService;
        private readonly ISaveProtectedSettingsService _saveProtectedSettingsService;

        /// <summary>
        /// Dependencies are stored as given; nothing is checked or called here.
        /// </summary>
        public ResourceGroupActionService(
            ILogger<ResourceGroupActionService> logger,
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

        /// <inheritdoc />
        public Task<ResourceGroupDetailsResult> GetDetailsAsync(
            string resourceGroupName,
            string subscriptionId,
            CancellationToken cancellationToken = default)
        {
            _logger.LogInformation(
                "Getting details for Resource Group '{ResourceGroupName}' (subscription: {SubscriptionId})",
                resourceGroupName,
                subscriptionId);

            // Name is checked before the subscription, so a request missing both reports the name;
            // a null name is replaced with an empty string in the result.
            if (string.IsNullOrWhiteSpace(resourceGroupName))
            {
                return Task.FromResult(
                    ResourceGroupDetailsResult.Failed(
                        resourceGroupName ?? string.Empty,
                        "Resource Group name is required",
                        "The resourceGroupName parameter cannot be null or empty."));
            }

            if (string.IsNullOrWhiteSpace(subscriptionId))
            {
                return Task.FromResult(
                    ResourceGroupDetailsResult.Failed(
                        resourceGroupName,
                        "Subscription ID is required",
                        "The subscriptionId parameter cannot be null or empty."));
            }

            try
            {
                // Find subscription by ID
                var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);

                // A subscription ID that is not in the configuration fails here without any call
                // to Azure.
                if (subscription == null)
                {
                    return Task.FromResult(
                        ResourceGroupDetailsResult.Failed(
                            resourceGroupName,
                            $"Subscription '{subscriptionId}' not found in configuration"));
                }

                // Get resource group details from Azure
                var azureConnection = _connectionFactory.CreateForSubscription(subscription);

                var subscriptionsManager = new SubscriptionsManager(azureConnection);
                // Called synchronously; any exception from creating the connection or from this
                // lookup lands in the catch below and is returned as a Failed result carrying the
                // exception message.
                var resourceGroupDetails = subscriptionsManager.GetResourceGroup(subscriptionId, resourceGroupName);

                // ProvisioningState prefers the nested Properties value and falls back to the
                // top-level one. A CreatedTime or ChangedTime equal to default(DateTime) counts as
                // unknown and becomes null. Other values become a DateTimeOffset whose offset
                // follows the DateTime's Kind: zero for Utc, the machine's local offset for Local
                // or Unspecified.
                return Task.FromResult(
                    ResourceGroupDetailsResult.Succeeded(
                        resourceGroupName: resourceGroupName,
                        message: $"Resource Group '{resourceGroupName}' details retrieved successfully",
                        subscriptionId: subscriptionId,
                        location: resourceGroupDetails.Location,
                        provisioningState: resourceGroupDetails.Properties?.ProvisioningState ?? resourceGroupDetails.ProvisioningState,
                        managedBy: resourceGroupDetails.ManagedBy,
                        resourceId: resourceGroupDetails.Id,
                        tags: resourceGroupDetails.Tags,
                        createdOn: resourceGroupDetails.CreatedTime != default ? new System.DateTimeOffset(resourceGroupDetails.CreatedTime) : (System.DateTimeOffset?)null,
                        lastModifiedOn: resourceGroupDetails.ChangedTime != default ? new System.DateTimeOffset(resourceGroupDetails.ChangedTime) : (System.DateTimeOffset?)null));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Error getting details for Resource Group '{ResourceGroupName}'",
                    resourceGroupName);

                return Task.FromResult(
                    ResourceGroupDetailsResult.Failed(
                        resourceGroupName,
                        $"Failed to get details for Resource Group '{resourceGroupName}'",
                        ex.Message));
            }
        }

        /// <inheritdoc />
        public Task<object> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug(
                "Getting Resource Group details view model for {ResourceName} in {ApplicationName}",
                resourceName, applicationName);

            try
            {
                // applicationName may be a display name or a subscription ID; with no match, the
                // URL, tenant, subscription ID and all Azure-derived fields stay empty and
                // monitored is false.
                var subscription = FindSubscriptionByName(applicationName);
                var azureUrl = subscription != null
                    ? $"https://portal.azure.com/#resource/subscriptions/{subscription.SubscriptionId}/resourceGroups/{resourceName}/"
                    : string.Empty;

                // Defaults returned when the subscription is unknown or an Azure call fails, so
                // the model carries every field in all cases.
                var location = string.Empty;
                var createdOn = string.Empty;
                var changedOn = string.Empty;
                var tags = Array.Empty<object>();
                var resources = Array.Empty<object>();
                var resourceCount = 0;

                if (subscription != null)
                {
                    // The outer try covers creating the connection. The two inner tries keep a
                    // failed group lookup from preventing the resource listing and vice versa;
                    // each failure only logs a warning and leaves its defaults.
                    try
                    {
                        var connection = _connectionFactory.CreateForSubscription(subscription);
                        var subscriptionsManager = new SubscriptionsManager(connection);

                        try
                        {
                            var rgDetails = subscriptionsManager.GetResourceGroup(subscription.SubscriptionId, resourceName);
                            location = rgDetails.Location ?? string.Empty;
                            // default(DateTime) yields an empty string. Otherwise the value is
                            // formatted as stored, without time zone conversion, and the letters
                            // UTC are copied into the text as literals.
                            createdOn = rgDetails.CreatedTime != default
                                ? rgDetails.CreatedTime.ToString("yyyy-MM-dd HH:mm:ss UTC")
                                : string.Empty;
                            changedOn = rgDetails.ChangedTime != default
                                ? rgDetails.ChangedTime.ToString("yyyy-MM-dd HH:mm:ss UTC")
                                : string.Empty;

                            if (rgDetails.Tags != null && rgDetails.Tags.Count > 0)
                            {
                                // Each tag becomes a name/value pair whose value repeats the key,
                                // e.g. tag env=prod yields name "env" and value "env: prod"; a
                                // null or empty tag collection keeps the empty array.
                                tags = rgDetails.Tags.Select(t => (object)new { name = t.Key, value = t.Key + ": " + t.Value }).ToArray();
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Failed to fetch Resource Group '{ResourceName}' from Azure", resourceName);
                        }

                        try
                        {
                            var resourcesInRg = subscriptionsManager.GetResourcesInResourceGroup(subscription.SubscriptionId, resourceName);
                            // Count and list come from the same call, so resourceCount matches the
                            // length of resources whenever both are set.
                            resourceCount = resourcesInRg.Count;
                            resources = resourcesInRg.Select(r => (object)new
                            {
                                name = r.Name,
                                type = r.Type,
                                resourceId = r.Id
                            }).ToArray();
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Failed to fetch resources in Resource Group '{ResourceName}'", resourceName);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to create Azure connection for Resource Group '{ResourceName}'", resourceName);
                    }
                }

                // Read from configuration regardless of the Azure calls, so description and
                // monitored still appear when Azure is unreachable; group names match ignoring
                // case.
                var rgSettings = FindResourceGroupSettings(subscription, resourceName);
                var description = rgSettings?.Description ?? string.Empty;
                // A group with no settings entry is reported as not monitored.
                var monitored = rgSettings?.Enabled ?? false;

                return Task.FromResult<object>(new
                {
                    name = resourceName,
                    type = "Resource Group",
                    azureUrl,
                    tenantId = subscription?.TenantId ?? string.Empty,
                    subscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                    subscriptionId = subscription?.SubscriptionId ?? string.Empty,
                    location,
                    createdOn,
                    changedOn,
                    description,
                    monitored,
                    tags,
                    resources,
                    resourceCount
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Error getting Resource Group details view model for {ResourceName}",
                    resourceName);
                // Unlike the other methods, errors reaching this catch propagate to the caller
                // after logging instead of becoming a result object.
                throw;
            }
        }

        /// <inheritdoc />
        public async Task<ResourceGroupDetailsResult> SaveDescriptionAsync(string resourceName, string applicationName, string? formData = null, CancellationToken cancellationToken = default)
        {
            _logger.LogInformation(
                "Saving description for Resource Group '{ResourceName}' in subscription '{ApplicationName}'",
                resourceName, applicationName);

            // These early returns leave the configuration untouched; unlike GetDetailsAsync, the
            // failures carry no detail text.
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return ResourceGroupDetailsResult.Failed(
                    resourceName ?? string.Empty,
                    "Resource Group name is required");
            }

            if (string.IsNullOrWhiteSpace(applicationName))
            {
                return ResourceGroupDetailsResult.Failed(
                    resourceName,
                    "Application name is required");
            }

            try
            {
                // Absent, blank, malformed or description-less form data leaves this empty, and
                // the empty string is still saved, clearing any existing description.
                var description = string.Empty;
                if (!string.IsNullOrWhiteSpace(formData))
                {
                    try
                    {
                        using var doc = System.Text.Json.JsonDocument.Parse(formData);
                        // TryGetProperty needs an object root and GetString a string or null
                        // value; other JSON shapes raise InvalidOperationException, which the
                        // JsonException handler does not catch, so the outer catch turns it into a
                        // Failed result.
                        if (doc.RootElement.TryGetProperty("description", out var descElement))
                        {
                            description = descElement.GetString() ?? string.Empty;
                        }
                    }
                    catch (System.Text.Json.JsonException ex)
                    {
                        // Malformed JSON is only logged; the save goes on with an empty
                        // description.
                        _logger.LogWarning(ex, "Failed to parse form data JSON for Resource Group '{ResourceName}'", resourceName);
                    }
                }

                var agentSettings = _settings.CurrentValue;
                // Resolved the same way as in the view model, so a name or ID that finds a
                // subscription there finds it here.
                var subscription = FindSubscriptionByName(applicationName);

                if (subscription == null)
                {
                    return ResourceGroupDetailsResult.Failed(
                        resourceName,
                        $"Subscription '{applicationName}' not found in configuration");
                }

                // Matched ignoring case, so saving for "RG1" updates an existing "rg1" entry
                // instead of adding a second one.
                var rgSettings = subscription.ResourceGroups.FirstOrDefault(rg =>
                    string.Equals(rg.Name, resourceName, StringComparison.OrdinalIgnoreCase));

                if (rgSettings == null)
                {
                    // A group saved for the first time is added with Enabled set to true, so
                    // giving it a description also makes the view model report it as monitored.
                    rgSettings = new ResourceGroupSettings
                    {
                        Name = resourceName,
                        Enabled = true,
                        Description = description
                    };
                    subscription.ResourceGroups.Add(rgSettings);
                }
                else
                {
                    rgSettings.Description = description;
                }

                // Writes agentSettings after the entry was added or updated in memory; if this
                // throws, the outer catch returns Failed, and the in-memory change made above is
                // not undone.
                await _saveProtectedSettingsService.SaveAsync(agentSettings);

                return ResourceGroupDetailsResult.Succeeded(
                    resourceGroupName: resourceName,
                    message: $"Description saved for Resource Group '{resourceName}'");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                    "Error saving description for Resource Group '{ResourceName}'",
                    resourceName);

                return ResourceGroupDetailsResult.Failed(
                    resourceName,
                    $"Failed to save description for Resource Group '{resourceName}'",
                    ex.Message);
            }
        }

        /// <inheritdoc />
        public Task<ResourceGroupDetailsResult> SaveMonitoredAsync(
            string subscriptionId,
            CancellationToken cancellationToken = default)
        {
            _logger.LogInformation(
                "Saving monitored resource groups for subscription '{SubscriptionId}'",
                subscriptionId);

            _logger.LogWarning("Save monitored resource groups not yet implemented");

            return Task.FromResult(
                ResourceGroupDetailsResult.Failed(
                    string.Empty,
                    "Save monitored resource groups is not yet implemented",
                    "This feature requires further integration."));
        }

        /// <summary>
        /// Returns the first configured subscription whose display name or subscription ID equals
        /// the text ignoring case; blank input returns null without scanning. If one subscription's
        /// display name equals another's ID, configuration order decides which is returned.
        /// </summary>
        private SubscriptionSettings? FindSubscriptionByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }

            return _settings.CurrentValue.Monitoring.Subscriptions
                .FirstOrDefault(s =>
                    string.Equals(s.DisplayName, name, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(s.SubscriptionId, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Accepts a null subscription so the view model can call it even when no subscription was
        /// resolved; names match ignoring case and the first match wins.
        /// </summary>
        private static ResourceGroupSettings? FindResourceGroupSettings(SubscriptionSettings? subscription, string resourceName)
        {
            if (subscription == null)
            {
                return null;
            }

            return subscription.ResourceGroups.FirstOrDefault(rg =>
                string.Equals(rg.Name, resourceName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
