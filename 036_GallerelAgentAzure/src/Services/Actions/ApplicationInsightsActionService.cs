/*
 * Assembles data for Application Insights resources in Azure. It reads the component through a
 * per-subscription connection and, for the details page, lists web sites whose app settings carry
 * the same instrumentation key. It also resolves named KQL queries from configuration, runs them
 * and converts the first result table, and writes a per-resource configuration entry back through
 * the protected-settings saver. The view-model methods parse the application name into parts plus
 * a subscription and fetch the component. They catch and log each failing step so that a partly
 * filled anonymous model still comes back. Configuration entries are matched on name and
 * instrumentation key together, so the key must be read from Azure before any description or query
 * lookup can succeed. All methods do their work synchronously and hand back already completed
 * tasks.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Common;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ApplicationInsights.Components;
using Gallerel.Libraries.Azure.Models.AppServices.WebSites.Config;
using Gallerel.Libraries.SettingsProtection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Default implementation of Application Insights action operations.
/// Uses <see cref="IAzureApiConnectionFactory"/> for API access and
/// <see cref="IOptionsMonitor{AgentSettingsModel}"/> for subscription settings lookup.
/// </summary>
public class ApplicationInsightsActionService : IApplicationInsightsActionService
{
    /// <summary>
    /// Used for debug traces of each request, for warnings when optional data is skipped, and for
    /// errors when a result is reported as failed.
    /// </summary>
    private readonly ILogger<ApplicationInsightsActionService> _logger;
    /// <summary>
    /// Creates the Azure API connection for a given subscription; each method creates its own
    /// connection per call rather than keeping one.
    /// </summary>
    private readonly IAzureApiConnectionFactory _connectionFactory;
    /// <summary>
    /// Source of the subscription list and its Application Insights configuration; SaveConfigAsync
    /// also edits the current value in place before persisting it.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    /// <summary>
    /// Supplies the subscription name shown in every view model, given the configured display name
    /// and id.
    /// </summary>
    private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
    /// <summary>
    /// Turns the application name into a portal URL; a null answer is replaced by an empty string
    /// in the view models.
    /// </summary>
    private readonly IAzurePortalLinkService _portalLinkService;
    /// <summary>
    /// Persists the whole current settings object after SaveConfigAsync has changed it.
    /// </summary>
    private readonly ISaveProtectedSettingsService _saveProtectedSettingsService;

    /// <summary>
    /// Constructor.
    /// </summary>
    public ApplicationInsightsActionService(
        ILogger<ApplicationInsightsActionService> logger,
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
    /// See <see cref="IApplicationInsightsActionService.GetDetailsViewModelAsync(string, string, CancellationToken)"/>.
    /// </summary>
    public Task<object> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        // Debug-level trace only; nothing below depends on it.
        _logger.LogDebug("Getting Application Insights details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // The application name carries the subscription display name and resource group as parts;
        // the helper also returns the matching configured subscription, or null when none is
        // found.
        var (parts, subscription) = AgentHelper.ParseApplicationName(applicationName, _settings);
        // Read only to keep the part layout explicit; the display name in the model comes from the
        // cache instead.
        var subscriptionDisplayName = parts.Length > 0 ? parts[0] : string.Empty;
        // A missing second part leaves the resource group empty, which skips the Azure lookup
        // below.
        var resourceGroup = parts.Length > 1 ? parts[1] : string.Empty;

        // Get Application Insights component details
        string location = string.Empty;
        // Every field starts as an empty string so the model still renders when the subscription,
        // resource group or component is missing.
        string instrumentationKey = string.Empty;
        string connectionString = string.Empty;
        string description = string.Empty;
        string applicationType = string.Empty;
        // Stays null rather than zero when unknown, so the view can tell "not reported" from 0
        // percent.
        double? samplingPercentage = null;
        string provisioningState = string.Empty;
        Dictionary<string, string> azureTags = [];
        // Kept outside the try block because the description lookup below runs only when a
        // component was actually found.
        Component? component = null;

        // A failure here is logged as a warning and the page is built from the defaults instead of
        // failing.
        try
        {
            // Azure is only queried when both the subscription and the resource group are known.
            if (subscription != null && !string.IsNullOrWhiteSpace(resourceGroup))
            {
                var connection = _connectionFactory.CreateForSubscription(subscription);
                var manager = new ApplicationInsightsManager(connection, subscription.SubscriptionId);
                // A null result means the component was not found; the defaults then remain.
                component = manager.GetComponent(resourceGroup, resourceName);

                if (component != null)
                {
                    location = component.Location ?? string.Empty;
                    instrumentationKey = component.Properties?.InstrumentationKey ?? string.Empty;
                    connectionString = component.Properties?.ConnectionString ?? string.Empty;
                    applicationType = component.Properties?.Application_Type ?? string.Empty;
                    samplingPercentage = component.Properties?.SamplingPercentage;
                    provisioningState = component.Properties?.ProvisioningState ?? string.Empty;
                    // A component without tags yields an empty dictionary, so the tag projection
                    // below never sees null.
                    azureTags = component.Tags ?? [];
                }
            }
        }
        catch (Exception ex)
        {
            // Swallowed on purpose: the web-site and description steps still run, though with an
            // empty key they will find nothing.
            _logger.LogWarning(ex, "Failed to get Application Insights component for {ResourceName}", resourceName);
        }

        // Get WebSites using this Application Insights
        var webSitesUsingAppInsights = new List<object>();
        // Scanning web sites is best effort; its failure leaves the list empty without hiding the
        // component data.
        try
        {
            // Sites are matched by instrumentation key, so without one there is nothing to compare
            // against.
            if (subscription != null && !string.IsNullOrWhiteSpace(instrumentationKey))
            {
                webSitesUsingAppInsights = GetWebSitesUsingAppInsights(subscription, subscription.SubscriptionId, instrumentationKey);
            }
        }
        catch (Exception ex)
        {
            // GetWebSitesUsingAppInsights already catches its own failures; this outer catch logs
            // anything that still escapes.
            _logger.LogWarning(ex, "Failed to get WebSites for Application Insights {ResourceName}", resourceName);
        }

        // Look up description from config
        if (subscription != null && component != null)
        {
            // Matching needs both the resource name and a non-blank key; if the component had no
            // key, no entry matches and the description stays empty.
            var specificApplicationInsights = FindSpecificApplicationInsightsConfiguration(subscription.ApplicationInsightsConfiguration, resourceName, instrumentationKey);
            if (specificApplicationInsights != null)
            {
                description = specificApplicationInsights.Description ?? string.Empty;
            }
        }

        // Tags whose key contains "hidden-link" are dropped and the rest sorted by key descending,
        // e.g. {app, hidden-link:/x, env} becomes [env, app].
        var azureProvisioningTags = azureTags
            .Where(t => !t.Key.Contains("hidden-link"))
            .OrderByDescending(t => t.Key)
            .Select(t => new { t.Key, t.Value })
            .ToArray();

        // Anonymous model handed back as object; the consumer binds by property name, so renaming
        // a property changes what the view sees.
        var viewModel = new
        {
            Name = resourceName,
            ResourceName = resourceName,
            Kind = "Application Insights",
            ResourcePortalUrl = _portalLinkService.GetResourcePortalUrl(applicationName) ?? string.Empty,
            SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
            SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(
                subscription?.DisplayName, subscription?.SubscriptionId),
            TenantId = subscription?.TenantId ?? string.Empty,
            ResourceGroupName = resourceGroup,
            Location = location,
            InstrumentationKey = instrumentationKey,
            ConnectionString = connectionString,
            Description = description,
            ApplicationType = applicationType,
            SamplingPercentage = samplingPercentage,
            ProvisioningState = provisioningState,
            AzureTags = azureProvisioningTags,
            WebSitesUsingAppInsights = webSitesUsingAppInsights.ToArray(),
            SelectedAzureResourceFilter = "fa-sort"
        };

        // Nothing above awaits, so the result is wrapped in a completed task.
        return Task.FromResult<object>(viewModel);
    }

    /// <summary>
    /// See <see cref="IApplicationInsightsActionService.GetEditViewModelAsync(string, string, CancellationToken)"/>.
    /// </summary>
    public Task<object> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        // Same lookup pattern as the details view, but fetches only the fields the edit form
        // shows.
        _logger.LogDebug("Getting Application Insights edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // Only the resource group part is needed here; the subscription also supplies the stored
        // configuration.
        var (parts, subscription) = AgentHelper.ParseApplicationName(applicationName, _settings);
        // An empty resource group skips the Azure call and leaves every component field empty.
        var resourceGroup = parts.Length > 1 ? parts[1] : string.Empty;

        // Get Application Insights component details for edit form
        string description = string.Empty;
        string instrumentationKey = string.Empty;
        string location = string.Empty;
        Dictionary<string, string> azureTags = [];
        // Tells the form whether a configuration entry already exists for this name and key pair.
        var hasConfig = false;

        // Component read failures are logged and the form is built from defaults.
        try
        {
            // Both subscription and resource group are required before a connection is made.
            if (subscription != null && !string.IsNullOrWhiteSpace(resourceGroup))
            {
                var connection = _connectionFactory.CreateForSubscription(subscription);
                var manager = new ApplicationInsightsManager(connection, subscription.SubscriptionId);
                // Null when the component does not exist; the defaults then stay in place.
                var component = manager.GetComponent(resourceGroup, resourceName);

                if (component != null)
                {
                    instrumentationKey = component.Properties?.InstrumentationKey ?? string.Empty;
                    location = component.Location ?? string.Empty;
                    // Tags fall back to an empty dictionary so the projection below has something
                    // to enumerate.
                    azureTags = component.Tags ?? [];
                }
            }
        }
        catch (Exception ex)
        {
            // Not rethrown: an edit form with empty Azure fields is still returned.
            _logger.LogWarning(ex, "Failed to get Application Insights component for edit view {ResourceName}", resourceName);
        }

        // Look up configuration
        try
        {
            // The key check runs before the lookup, so a component without a key never reports
            // HasConfig as true.
            var specificApplicationInsights = subscription != null && !string.IsNullOrWhiteSpace(instrumentationKey) ? FindSpecificApplicationInsightsConfiguration(subscription.ApplicationInsightsConfiguration, resourceName, instrumentationKey) : null;

            // A match means the form edits an existing entry instead of creating a new one.
            if (specificApplicationInsights != null)
            {
                description = specificApplicationInsights.Description;
                // Set only together with the description, so HasConfig always reflects a real
                // match.
                hasConfig = true;
            }
        }
        catch (Exception ex)
        {
            // Configuration read problems are logged and the form falls back to an empty
            // description.
            _logger.LogWarning(ex, "Failed to read Application Insights config for {ResourceName}", resourceName);
        }

        // Same hidden-link filter and descending key order as the details view.
        var azureProvisioningTags = azureTags
            .Where(t => !t.Key.Contains("hidden-link"))
            .OrderByDescending(t => t.Key)
            .Select(t => new { t.Key, t.Value })
            .ToArray();

        // HasConfig and InstrumentationKey let the form post back the key that SaveConfigAsync
        // matches on.
        var editViewModel = new
        {
            Name = resourceName,
            Kind = "Application Insights",
            Description = description,
            TenantId = subscription?.TenantId ?? string.Empty,
            SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
            SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(
                subscription?.DisplayName, subscription?.SubscriptionId),
            ResourceGroupName = resourceGroup,
            ResourcePortalUrl = _portalLinkService.GetResourcePortalUrl(applicationName) ?? string.Empty,
            Location = location,
            AzureTags = azureProvisioningTags,
            InstrumentationKey = instrumentationKey,
            HasConfig = hasConfig
        };

        // Returned as a completed task; no asynchronous work happens in this method.
        return Task.FromResult<object>(editViewModel);
    }

    /// <summary>
    /// See <see cref="IApplicationInsightsActionService.GetQueriesViewModelAsync(string, string, string?, CancellationToken)"/>.
    /// </summary>
    public Task<object> GetQueriesViewModelAsync(string resourceName, string applicationName, string? queryScope = null, CancellationToken cancellationToken = default)
    {
        // Builds the page that lists configured queries and the scope selector for running them.
        _logger.LogDebug("Getting Application Insights queries view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // Subscription and resource group come from the application name, as in the other view
        // builders.
        var (parts, subscription) = AgentHelper.ParseApplicationName(applicationName, _settings);
        // Kept for symmetry with the details view; the model uses the cached subscription name
        // instead.
        var subscriptionDisplayName = parts.Length > 0 ? parts[0] : string.Empty;
        var resourceGroup = parts.Length > 1 ? parts[1] : string.Empty;

        // Get Application Insights component details
        string instrumentationKey = string.Empty;
        // The key read below drives both query lookup and description lookup, so it must be filled
        // first.
        string location = string.Empty;
        string description = string.Empty;
        Dictionary<string, string> azureTags = [];

        // A failed component read leaves the key empty, which makes the specific query list empty
        // too.
        try
        {
            // The Azure call needs both a subscription and a resource group.
            if (subscription != null && !string.IsNullOrWhiteSpace(resourceGroup))
            {
                var connection = _connectionFactory.CreateForSubscription(subscription);
                var manager = new ApplicationInsightsManager(connection, subscription.SubscriptionId);
                // Null when the resource is missing; fields then keep their defaults.
                var component = manager.GetComponent(resourceGroup, resourceName);

                if (component != null)
                {
                    instrumentationKey = component.Properties?.InstrumentationKey ?? string.Empty;
                    location = component.Location ?? string.Empty;
                    // Tags fall back to an empty dictionary so the projection below can enumerate
                    // them.
                    azureTags = component.Tags ?? [];
                }
            }
        }
        catch (Exception ex)
        {
            // Logged only; the page still renders with the global queries.
            _logger.LogWarning(ex, "Failed to get Application Insights component for queries view {ResourceName}", resourceName);
        }

        // Get configured queries
        var (processableQueryList, globalQueryList, queries) = GetConfiguredQueries(subscription, resourceName, instrumentationKey);
        // A valid request wins ("  global " trims and matches case-insensitively to Global);
        // otherwise an unknown or null scope picks Specific when any specific query exists and
        // Global otherwise.
        var effectiveScope = NormalizeQueryScope(queryScope) ?? (processableQueryList.Length > 0 ? QueryScopeSpecific : QueryScopeGlobal);

        // The description lookup needs a subscription; the helper itself rejects a blank key.
        if (subscription != null)
        {
            var specificApplicationInsights = FindSpecificApplicationInsightsConfiguration(subscription.ApplicationInsightsConfiguration, resourceName, instrumentationKey);
            // Without a matching entry the description stays empty.
            if (specificApplicationInsights != null)
            {
                description = specificApplicationInsights.Description ?? string.Empty;
            }
        }

        // Same filtering and descending key ordering as the other view models.
        var azureProvisioningTags = azureTags
            .Where(t => !t.Key.Contains("hidden-link"))
            .OrderByDescending(t => t.Key)
            .Select(t => new { t.Key, t.Value })
            .ToArray();

        // The two Can... flags follow list emptiness, and the Is... flags mirror the chosen scope
        // for the selector.
        var viewModel = new
        {
            Name = resourceName,
            ResourceName = resourceName,
            Kind = "Application Insights",
            ResourcePortalUrl = _portalLinkService.GetResourcePortalUrl(applicationName) ?? string.Empty,
            SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
            SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(
                subscription?.DisplayName, subscription?.SubscriptionId),
            TenantId = subscription?.TenantId ?? string.Empty,
            ResourceGroupName = resourceGroup,
            Location = location,
            InstrumentationKey = instrumentationKey,
            Description = description,
            AzureTags = azureProvisioningTags,
            Queries = queries,
            ProcessableQueryList = processableQueryList,
            GlobalQueryList = globalQueryList,
            CanEditProcessableQueries = processableQueryList.Length > 0,
            CanEditGlobalQueries = globalQueryList.Length > 0,
            SelectedQueryScope = effectiveScope,
            IsSpecificQueryScope = effectiveScope == QueryScopeSpecific,
            IsGlobalQueryScope = effectiveScope == QueryScopeGlobal
        };

        // Returned synchronously wrapped in a task.
        return Task.FromResult<object>(viewModel);
    }

    /// <summary>
    /// See <see cref="IApplicationInsightsActionService.GetDetailsAsync(string, string, string, CancellationToken)"/>.
    /// </summary>
    public Task<ApplicationInsightsDetailsResult> GetDetailsAsync(string applicationInsightsName, string subscriptionId, string resourceGroupName, CancellationToken cancellationToken = default)
    {
        // Unlike the view builders, this path validates its input and reports failures as result
        // objects instead of falling back to defaults.
        _logger.LogInformation(
            "Getting details for Application Insights '{ApplicationInsightsName}' in resource group '{ResourceGroupName}' (subscription: {SubscriptionId})",
            applicationInsightsName, resourceGroupName, subscriptionId);

        // Checks run in order name, subscription, resource group; the first missing value decides
        // the message.
        if (string.IsNullOrWhiteSpace(applicationInsightsName))
        {
            // The name may be null here, so an empty string is passed to keep the result's name
            // non-null.
            return Task.FromResult(ApplicationInsightsDetailsResult.Failed(applicationInsightsName ?? string.Empty, "Application Insights name is required", "The applicationInsightsName parameter cannot be null or empty."));
        }

        // A blank subscription id is rejected before any configuration lookup.
        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(ApplicationInsightsDetailsResult.Failed(applicationInsightsName, "Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
        }

        // A blank resource group is rejected before any Azure call.
        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(ApplicationInsightsDetailsResult.Failed(applicationInsightsName, "Resource Group name is required", "The resourceGroupName parameter cannot be null or empty."));
        }

        // Any exception from configuration lookup or the Azure call becomes a failed result below.
        try
        {
            // The subscription must exist in configuration because its settings are needed to
            // create the connection.
            var subscription = FindSubscription(subscriptionId);
            if (subscription == null)
            {
                return Task.FromResult(ApplicationInsightsDetailsResult.Failed(applicationInsightsName, $"Subscription '{subscriptionId}' not found in configuration", "Configuration not found for the specified subscription."));
            }

            var connection = _connectionFactory.CreateForSubscription(subscription);
            // The manager is scoped to the subscription id as passed in by the caller.
            var manager = new ApplicationInsightsManager(connection, subscriptionId);

            var component = manager.GetComponent(resourceGroupName, applicationInsightsName);

            // A missing component is reported as a failure, not as an empty success.
            if (component == null)
            {
                return Task.FromResult(ApplicationInsightsDetailsResult.Failed(applicationInsightsName, $"Application Insights '{applicationInsightsName}' not found", "The resource was not found in the specified resource group."));
            }

            // Every optional property is read with a null-conditional, so a component without
            // Properties still succeeds with null values.
            return Task.FromResult(ApplicationInsightsDetailsResult.Succeeded(
                applicationInsightsName,
                $"Successfully retrieved details for Application Insights '{applicationInsightsName}'",
                subscriptionId,
                resourceGroupName,
                resourceId: component.Id,
                location: component.Location,
                provisioningState: component.Properties?.ProvisioningState,
                kind: component.Kind,
                applicationType: component.Properties?.Application_Type,
                instrumentationKey: component.Properties?.InstrumentationKey,
                connectionString: component.Properties?.ConnectionString,
                applicationId: component.Properties?.AppId,
                flowType: component.Properties?.Flow_Type,
                requestSource: component.Properties?.Request_Source,
                samplingPercentage: component.Properties?.SamplingPercentage,
                retentionInDays: component.Properties?.RetentionInDays,
                tags: component.Tags));
        }
        catch (Exception ex)
        {
            // Logged at error level because this path reports failure to the caller instead of
            // falling back.
            _logger.LogError(ex, "Error getting Application Insights details for {ApplicationInsightsName}", applicationInsightsName);
            // The exception message appears both in the summary text and as the detail.
            return Task.FromResult(ApplicationInsightsDetailsResult.Failed(applicationInsightsName, $"Error retrieving details: {ex.Message}", ex.Message));
        }
    }

    /// <summary>
    /// Name of the specific app insights scope in the action query dropdown.
    /// </summary>
    public const string QueryScopeSpecific = "Specific";

    /// <summary>
    /// Name of the global scope in the action query dropdown.
    /// </summary>
    public const string QueryScopeGlobal = "Global";

    /// <summary>
    /// Maps any casing or surrounding spaces of "Specific" or "Global" to the canonical constant;
    /// anything else, including null, gives null so callers apply their own default.
    /// </summary>
    private static string? NormalizeQueryScope(string? scope)
    {
        // Trimming first lets " Specific " match; a null scope stays null and matches neither
        // constant.
        var normalized = scope?.Trim();
        return string.Equals(normalized, QueryScopeSpecific, StringComparison.OrdinalIgnoreCase)
            ? QueryScopeSpecific
            : string.Equals(normalized, QueryScopeGlobal, StringComparison.OrdinalIgnoreCase)
                ? QueryScopeGlobal
                : null;
    }
    /// <summary>
    /// See <see cref="IApplicationInsightsActionService.QueryAsync(string, string, string, string, string?, string?, CancellationToken)"/>.
    /// </summary>
    public Task<ApplicationInsightsQueryResult> QueryAsync(string applicationInsightsName, string subscriptionId, string resourceGroupName, string query, string? timespan = null, string? queryScope = null, CancellationToken cancellationToken = default)
    {
        // Executes a configured query by its display name against the component's AppId and
        // converts the first result table.
        _logger.LogInformation(
            "Executing query against Application Insights '{ApplicationInsightsName}' in resource group '{ResourceGroupName}' (subscription: {SubscriptionId})",
            applicationInsightsName, resourceGroupName, subscriptionId);

        // Validation order is name, subscription, resource group, then query; the first blank
        // value decides the failure.
        if (string.IsNullOrWhiteSpace(applicationInsightsName))
        {
            return Task.FromResult(ApplicationInsightsQueryResult.Failed(applicationInsightsName ?? string.Empty, "Application Insights name is required", "The applicationInsightsName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(ApplicationInsightsQueryResult.Failed(applicationInsightsName, "Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(ApplicationInsightsQueryResult.Failed(applicationInsightsName, "Resource Group name is required", "The resourceGroupName parameter cannot be null or empty."));
        }

        // The query text is checked only for blankness here; ResolveKqlQuery decides whether it
        // names a configured query.
        if (string.IsNullOrWhiteSpace(query))
        {
            return Task.FromResult(ApplicationInsightsQueryResult.Failed(applicationInsightsName, "Query is required", "The query parameter cannot be null or empty."));
        }

        // Two catch blocks follow: an unauthorized error gets its own error code, every other
        // exception a generic failure.
        try
        {
            // The subscription settings supply both the connection and the query configuration.
            var subscription = FindSubscription(subscriptionId);
            if (subscription == null)
            {
                // The query text is echoed back so the caller can see what was attempted.
                return Task.FromResult(ApplicationInsightsQueryResult.Failed(applicationInsightsName, $"Subscription '{subscriptionId}' not found in configuration", "Configuration not found for the specified subscription.", null, query));
            }

            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new ApplicationInsightsManager(connection, subscriptionId);
            // A missing component is not an error by itself; it surfaces below as a missing AppId.
            var component = manager.GetComponent(resourceGroupName, applicationInsightsName);
            // The query API is addressed by the component's AppId, not by its resource name.
            var appId = component?.Properties?.AppId;

            // Without an AppId no query can be sent, so the method stops before resolving the
            // query name.
            if (string.IsNullOrWhiteSpace(appId))
            {
                return Task.FromResult(ApplicationInsightsQueryResult.Failed(applicationInsightsName, "Application Insights AppId not found", "Could not retrieve the Application ID required for executing queries."));
            }

                // Turns the requested display name into the configured command; only text equal to
                // a configured DisplayName yields a command, anything else ends in an exception
                // caught below.
                var resolvedQuery = ResolveKqlQuery(subscription, applicationInsightsName, component?.Properties?.InstrumentationKey, query, queryScope);

            // The resolved command is logged at debug level together with the AppId it targets.
            _logger.LogDebug("Executing KQL query against AppId '{AppId}': {Query}", appId, resolvedQuery);

            // Times only the ExecuteQuery call, not configuration or component lookup.
            var stopwatch = Stopwatch.StartNew();
            var queryResult = manager.ExecuteQuery(appId, resolvedQuery);
            stopwatch.Stop();

            // A null response is reported as a failure carrying the resolved query for diagnosis.
            if (queryResult == null)
            {
                return Task.FromResult(ApplicationInsightsQueryResult.Failed(
                    applicationInsightsName,
                    "Application Insights query returned no response",
                    "The Application Insights query API returned an empty response. Verify the configured query and Azure access rights.",
                    null,
                    resolvedQuery));
            }

            // A response without a Tables collection is treated as invalid rather than empty.
            if (queryResult.Tables == null)
            {
                return Task.FromResult(ApplicationInsightsQueryResult.Failed(
                    applicationInsightsName,
                    "Application Insights query returned an invalid response",
                    "The Application Insights query response did not contain a tables collection. Verify the configured query and Azure access rights.",
                    null,
                    resolvedQuery));
            }

            // An empty Tables collection counts as success with no columns or rows.
            if (queryResult.Tables.Count == 0)
            {
                return Task.FromResult(ApplicationInsightsQueryResult.Succeeded(
                    applicationInsightsName,
                    "Query executed successfully but returned no results",
                    resolvedQuery,
                    executionTimeMs: stopwatch.ElapsedMilliseconds));
            }

            // Only the first table is converted; any further tables in the response are ignored.
            var table = queryResult.Tables[0];
            // Column names and types are read as parallel lists in the same order; missing columns
            // give empty lists.
            var columns = table.Columns?.Select(c => c.Name).ToList() ?? [];
            var columnTypes = table.Columns?.Select(c => c.Type).ToList() ?? [];
            // Each row is turned into a list of objects in column order; null rows give an empty
            // list.
            var rows = table.Rows?.Select(r => r.Cast<object>().ToList()).ToList() ?? [];

            // The row count in the message is the converted row count of the first table.
            return Task.FromResult(ApplicationInsightsQueryResult.Succeeded(
                applicationInsightsName,
                $"Query executed successfully, returned {rows.Count} rows",
                resolvedQuery,
                columns: columns,
                columnTypes: columnTypes,
                rows: rows,
                executionTimeMs: stopwatch.ElapsedMilliseconds));
        }
        catch (UnauthorizedAccessException ex)
        {
            // The catch order matters: this more specific exception must come before the general
            // catch so it keeps the "Unauthorized" code.
            _logger.LogError(ex, "Unauthorized access executing query against Application Insights '{ApplicationInsightsName}'", applicationInsightsName);
            // The original query text, not the resolved one, is returned here because resolution
            // may not have finished.
            return Task.FromResult(ApplicationInsightsQueryResult.Failed(
                applicationInsightsName,
                "Unauthorized: unable to execute query",
                ex.Message,
                "Unauthorized",
                query));
        }
        catch (Exception ex)
        {
            // Covers resolution failures from ResolveKqlQuery as well as Azure errors.
            _logger.LogError(ex, "Error executing query against Application Insights '{ApplicationInsightsName}'", applicationInsightsName);
            return Task.FromResult(ApplicationInsightsQueryResult.Failed(applicationInsightsName, $"Error executing query: {ex.Message}", ex.Message, null, query));
        }
    }

    /// <summary>
    /// See <see cref="IApplicationInsightsActionService.SaveConfigAsync(string, string, string, string?, CancellationToken)"/>.
    /// </summary>
    public Task<ApplicationInsightsDetailsResult> SaveConfigAsync(string applicationInsightsName, string subscriptionId, string resourceGroupName, string? formData = null, CancellationToken cancellationToken = default)
    {
        // Creates or updates the subscription's configuration entry for one Application Insights
        // resource and persists all settings.
        _logger.LogInformation(
            "Saving config for Application Insights '{ApplicationInsightsName}' in resource group '{ResourceGroupName}' (subscription: {SubscriptionId})",
            applicationInsightsName, resourceGroupName, subscriptionId);

        try
        {
            // Only the subscription is validated; name and resource group are taken as given.
            var subscription = FindSubscription(subscriptionId);
            if (subscription == null)
            {
                // The name may be null here, so an empty string keeps the result's name non-null.
                return Task.FromResult(ApplicationInsightsDetailsResult.Failed(applicationInsightsName ?? string.Empty, "Subscription not found in configuration", "Configuration not found for the specified subscription."));
            }

            // Defaults used when no form data arrives: the passed name, and empty key and
            // description.
            var name = applicationInsightsName;
            var instrumentationKey = string.Empty;
            var description = string.Empty;

            // Without form data the entry is keyed by an empty instrumentation key.
            if (!string.IsNullOrWhiteSpace(formData))
            {
                try
                {
                    // ParseFormData returns nulls instead of throwing on malformed JSON, so
                    // missing fields fall back below.
                    var (parsedName, parsedInstrumentationKey, parsedDescription) = ParseFormData(formData);
                    // A name in the form replaces the passed name; a missing one keeps it.
                    name = parsedName ?? name;
                    instrumentationKey = parsedInstrumentationKey ?? string.Empty;
                    // Missing key or description become empty strings, never null.
                    description = parsedDescription ?? string.Empty;
                }
                catch (Exception ex)
                {
                    // Logged only; saving continues with whatever defaults are in place.
                    _logger.LogWarning(ex, "Failed to parse form data for SaveConfig");
                }
            }

            // Creates the configuration and its list when absent so the lookup and add below never
            // hit null.
            subscription.ApplicationInsightsConfiguration ??= new ApplicationInsightsConfiguration();
            subscription.ApplicationInsightsConfiguration.SpecificApplicationInsights ??= [];

            // Existing entries are matched by instrumentation key alone, case-insensitively; e.g.
            // a stored key "abc" and form key "ABC" update that entry's name and description.
            var specificApplicationInsights = subscription.ApplicationInsightsConfiguration.SpecificApplicationInsights
                .FirstOrDefault(ai => string.Equals(ai.InstrumentationKey, instrumentationKey, StringComparison.OrdinalIgnoreCase));

            // No entry with this key exists yet, so a new one is appended.
            if (specificApplicationInsights == null)
            {
                // New entries start enabled; queries are not set here.
                specificApplicationInsights = new SpecificApplicationInsightsConfiguration
                {
                    InstrumentationKey = instrumentationKey,
                    Name = name,
                    Description = description,
                    Enabled = true
                };
                // Added to the live settings object, which is the one saved below.
                subscription.ApplicationInsightsConfiguration.SpecificApplicationInsights.Add(specificApplicationInsights);
            }
            else
            {
                // Only name and description change on an existing entry; its key, enabled flag and
                // queries stay as they were.
                specificApplicationInsights.Name = name;
                specificApplicationInsights.Description = description;
            }

            // The save is waited on synchronously, so a failure lands in the catch below and
            // becomes a failed result.
            _saveProtectedSettingsService.SaveAsync(_settings.CurrentValue).GetAwaiter().GetResult();

            // Echoes the key that was used for matching, which may be empty when none was
            // supplied.
            return Task.FromResult(ApplicationInsightsDetailsResult.Succeeded(
                applicationInsightsName,
                $"Configuration saved for Application Insights '{name}'",
                subscriptionId,
                resourceGroupName,
                instrumentationKey: instrumentationKey));
        }
        catch (Exception ex)
        {
            // Logged at error level and returned as a failed result rather than rethrown.
            _logger.LogError(ex, "Error saving config for Application Insights '{ApplicationInsightsName}'", applicationInsightsName);
            // The exception message is repeated as both summary and detail.
            return Task.FromResult(ApplicationInsightsDetailsResult.Failed(applicationInsightsName ?? string.Empty, $"Error saving configuration: {ex.Message}", ex.Message));
        }
    }

    #region Private Helper Methods

    /// <summary>
    /// Gets web sites that use a specific Application Insights instrumentation key.
    /// </summary>
    private List<object> GetWebSitesUsingAppInsights(SubscriptionSettings subscription, string subscriptionId, string instrumentationKey)
    {
        // Returned empty whenever listing fails or no site matches.
        var webSitesUsingAppInsights = new List<object>();

        // The outer catch covers connection and listing failures; per-site problems are caught
        // inside the loop.
        try
        {
            var connection = _connectionFactory.CreateForSubscription(subscription);
            // This manager is created without a resource group and is used only to list every site
            // in the subscription.
            var appSettingsManager = new WebSitesManager(connection, subscriptionId);

            // First get all web sites, then check each one's AppSettings
            var allWebSites = appSettingsManager.GetAll();
            // Null or empty listings end the scan immediately.
            if (allWebSites == null || allWebSites.Count == 0)
            {
                return webSitesUsingAppInsights;
            }

            // Limit to first 50 web sites to avoid excessive processing time
            var webSitesToCheck = allWebSites.Take(50).ToList();

            // Each site costs at least one config call, plus a function listing for function apps.
            foreach (var website in webSitesToCheck)
            {
                // One failing site is logged at debug level and skipped, so the others are still
                // checked.
                try
                {
                    var resourceGroup = website.ResourceGroupName;
                    // Both the resource group and the site name are needed to read the site's
                    // config.
                    if (string.IsNullOrWhiteSpace(resourceGroup) || string.IsNullOrWhiteSpace(website.Name))
                    {
                        // Sites missing either value are skipped silently.
                        continue;
                    }

                    // A second manager scoped to the site's resource group is needed to read that
                    // site's settings.
                    var siteManager = new WebSitesManager(connection, subscriptionId, resourceGroup);
                    var siteAppSettings = siteManager.GetConfig(website.Name);

                    // Only an AppSettings result carries the key; any other config type is
                    // ignored.
                    if (siteAppSettings is AppSettings appSettings)
                    {
                        var siteInstrumentationKey = appSettings.APPINSIGHTS_INSTRUMENTATIONKEY;
                        // Blank site keys never match, and the comparison ignores case.
                        if (!string.IsNullOrWhiteSpace(siteInstrumentationKey) &&
                            string.Equals(siteInstrumentationKey, instrumentationKey, StringComparison.OrdinalIgnoreCase))
                        {
                            // Determine if it's a function app based on Kind
                            var isFunctionApp = website.Kind?.Contains("functionapp", StringComparison.OrdinalIgnoreCase) ?? false;

                            // Stays 0 for web apps and when the function listing fails.
                            int functionAppCount = 0;
                            // Functions are only counted for sites whose Kind contains
                            // "functionapp", e.g. "functionapp,linux".
                            if (isFunctionApp)
                            {
                                try
                                {
                                    // Failure here keeps the site in the list with a count of 0
                                    // instead of dropping it.
                                    var functions = siteManager.GetFunctions(website.Name, null);
                                    functionAppCount = functions?.Count ?? 0;
                                }
                                catch (Exception ex)
                                {
                                    _logger.LogDebug(ex, "Failed to get function count for site {SiteName}", website.Name);
                                }
                            }

                            // The icon class differs for function apps and web apps; the portal
                            // URL is always left empty here.
                            webSitesUsingAppInsights.Add(new
                            {
                                Name = website.Name,
                                FunctionAppCount = functionAppCount,
                                IconClass = isFunctionApp ? "fa-bolt text-warning" : "fa-globe text-primary",
                                ResourcePortalUrl = string.Empty
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Debug level because a single unreadable site is expected and not fatal.
                    _logger.LogDebug(ex, "Failed to check site {SiteName} for App Insights association", website.Name);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure before or outside the loop still returns the matches gathered so far.
            _logger.LogWarning(ex, "Failed to enumerate web sites for App Insights matching");
        }

        // The caller converts the list to an array for the view model.
        return webSitesUsingAppInsights;


    }

    /// <summary>
    /// Gets configured queries for the Application Insights resource from configuration.
    /// </summary>
    private (object[] specificQueries, object[] globalQueries, object[] queries) GetConfiguredQueries(SubscriptionSettings? subscription, string resourceName, string instrumentationKey)
    {
        // Both lists hold anonymous objects with Icon, DisplayName and Description, which
        // DisplayNameOf later reads back.
        var specificQueries = new List<object>();
        var globalQueries = new List<object>();

        // On exception, whatever was collected before the failure is still returned below.
        try
        {
            // No subscription or no configuration means there are no queries at all.
            if (subscription?.ApplicationInsightsConfiguration == null)
            {
                return ([], [], []);
            }

            // Get queries from specific App Insights config first
            var specificApplicationInsights = FindSpecificApplicationInsightsConfiguration(subscription.ApplicationInsightsConfiguration, resourceName, instrumentationKey);

            // Specific queries exist only if the name and key matched an entry; otherwise this
            // list stays empty.
            if (specificApplicationInsights?.Queries != null)
            {
                // Queries marked not visible are left out of the list.
                foreach (var query in specificApplicationInsights.Queries.Where(q => q.Visible))
                {
                    // The icon markup is built in code and rendered by the view.
                    specificQueries.Add(new
                    {
                        Icon = "<i class='far fa-fw fa-database text-primary'></i>",
                        DisplayName = query.DisplayName,
                        Description = query.Description
                    });
                }
            }

            // Add global Application Insights queries
            if (subscription.ApplicationInsightsConfiguration.Queries != null)
            {
                // Global queries are also filtered to visible ones and get a differently coloured
                // icon.
                foreach (var query in subscription.ApplicationInsightsConfiguration.Queries.Where(q => q.Visible))
                {
                    globalQueries.Add(new
                    {
                        Icon = "<i class='far fa-fw fa-database text-info'></i>",
                        DisplayName = query.DisplayName,
                        Description = query.Description
                    });
                }
            }
        }
        catch (Exception ex)
        {
            // Logged only; partial lists are still returned.
            _logger.LogWarning(ex, "Failed to load configured queries for {ResourceName}", resourceName);
        }

        // Combine with specific App Insights queries first
        var allQueries = new List<object>(specificQueries);

        // Specific entries win on a name clash, e.g. specific [Errors] with global [errors, Slow]
        // combine to [Errors, Slow].
        allQueries.AddRange(globalQueries.Where(g =>
            !specificQueries.Any(s => string.Equals(DisplayNameOf(s), DisplayNameOf(g), StringComparison.OrdinalIgnoreCase))));

        // Returned in the order specific, global, combined, matching how GetQueriesViewModelAsync
        // deconstructs it.
        return (specificQueries.ToArray(), globalQueries.ToArray(), allQueries.ToArray());
    }

    /// <summary>
    /// Reads DisplayName by reflection because the items are anonymous objects typed as object; a
    /// missing or non-string property gives null.
    /// </summary>
    private static string? DisplayNameOf(object projection) =>
        projection.GetType().GetProperty("DisplayName")?.GetValue(projection) as string;

    /// <summary>
    /// Maps a requested display name to the configured command text, honouring the scope. With no
    /// scope, a specific query wins over a global one of the same name.
    /// </summary>
    private string ResolveKqlQuery(
        SubscriptionSettings subscription,
        string resourceName,
        string? instrumentationKey,
        string queryNameOrKql,
        string? scope = null)
    {
        // Every failure is logged here and rethrown, so QueryAsync turns it into a failed result.
        try
        {
            // All queries, global and specific, live under this configuration.
            var appInsightsConfig = subscription.ApplicationInsightsConfiguration;
            if (appInsightsConfig == null)
            {
                // Without configuration no name can be resolved, so the error names the
                // subscription.
                throw new InvalidOperationException($"No Application Insights configuration exists for subscription '{subscription.DisplayName}' ({subscription.SubscriptionId}).");
            }

            // Null means no explicit scope, which allows specific lookup with a global fallback.
            var requestedScope = NormalizeQueryScope(scope);
            // Found only when both the resource name and a non-blank key match an entry.
            var specificApplicationInsights = FindSpecificApplicationInsightsConfiguration(appInsightsConfig, resourceName, instrumentationKey);

            // An explicit Global scope searches only the global list and never falls back to
            // specific queries.
            if (requestedScope == QueryScopeGlobal)
            {
                // Names match case-insensitively; an entry with a blank command counts as not
                // found.
                if (appInsightsConfig.Queries?.FirstOrDefault(query => string.Equals(query.DisplayName, queryNameOrKql, StringComparison.OrdinalIgnoreCase))
                    is { } globalQuery && !string.IsNullOrWhiteSpace(globalQuery.ExecuteCommand))
                {
                    return globalQuery.ExecuteCommand!;
                }

                // Global scope with no usable match ends here, without trying the specific list.
                throw new InvalidOperationException($"No global Kusto query named '{queryNameOrKql}' is configured for subscription '{subscription.DisplayName}'.");
            }

            // Specific and unscoped requests first try the resource's own queries.
            if (specificApplicationInsights?.Queries?.FirstOrDefault(query => string.Equals(query.DisplayName, queryNameOrKql, StringComparison.OrdinalIgnoreCase))
                is { } specificQuery && !string.IsNullOrWhiteSpace(specificQuery.ExecuteCommand))
            {
                return specificQuery.ExecuteCommand!;
            }

            // Falls back to the global list unless the caller insisted on the specific scope.
            if (requestedScope != QueryScopeSpecific
                && appInsightsConfig.Queries?.FirstOrDefault(query => string.Equals(query.DisplayName, queryNameOrKql, StringComparison.OrdinalIgnoreCase))
                is { } fallbackGlobalQuery && !string.IsNullOrWhiteSpace(fallbackGlobalQuery.ExecuteCommand))
            {
                return fallbackGlobalQuery.ExecuteCommand!;
            }

            // The error message distinguishes a missing configuration entry from a missing query
            // name.
            if (specificApplicationInsights == null)
            {
                // The key is shown in the message when present, to help match configuration
                // against Azure.
                var keyDescription = string.IsNullOrWhiteSpace(instrumentationKey)
                    ? "without an instrumentation key"
                    : $"with instrumentation key '{instrumentationKey}'";

                throw new InvalidOperationException($"No Application Insights configuration matches Azure resource '{resourceName}' {keyDescription}. Verify that the configured Application Insights name or instrumentation key matches the Azure resource.");
            }

            // An entry exists, but no query of this name has a usable command.
            throw new InvalidOperationException($"No configured Kusto query named '{queryNameOrKql}' was found for Application Insights resource '{resourceName}'.");
        }
        catch (Exception ex)
        {
            // Logged at warning level here; QueryAsync logs it again at error level.
            _logger.LogWarning(ex, "Failed to resolve query name '{QueryName}'", queryNameOrKql);
            // Rethrown unchanged so the caller keeps the original message and exception type.
            throw;
        }
    }

    /// <summary>
    /// Finds the configured Application Insights entry matching both name and instrumentation key.
    /// </summary>
    private static SpecificApplicationInsightsConfiguration? FindSpecificApplicationInsightsConfiguration(
        ApplicationInsightsConfiguration? configuration,
        string resourceName,
        string? instrumentationKey) =>
        configuration?.SpecificApplicationInsights?.FirstOrDefault(applicationInsights =>
            string.Equals(applicationInsights.Name, resourceName, StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrWhiteSpace(instrumentationKey)
            && string.Equals(applicationInsights.InstrumentationKey, instrumentationKey, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Parses form data to extract resource settings.
    /// </summary>
    private static (string? name, string? instrumentationKey, string? description) ParseFormData(string formData)
    {
        // Any parse or field-reading error collapses into all three values being null.
        try
        {
            // Both parsed documents are disposed when the method returns, after the string values
            // were copied out.
            using var jsonDoc = JsonDocument.Parse(formData);
            var root = jsonDoc.RootElement;

            // Accepts a wrapper whose "data" property is a JSON string holding the real fields,
            // e.g. {"data":"{\"Name\":\"x\"}"}.
            if (root.TryGetProperty("data", out var dataElement) && dataElement.ValueKind == JsonValueKind.String)
            {
                // The inner string is parsed as its own document before the fields are read.
                using var innerDoc = JsonDocument.Parse(dataElement.GetString()!);
                return ExtractFormFields(innerDoc.RootElement);
            }

            // Otherwise the fields are read straight from the root object.
            return ExtractFormFields(root);
        }
        catch
        {
            // Bad JSON or a non-string field value gives nulls, which the caller replaces with
            // defaults.
            return (null, null, null);
        }
    }

    /// <summary>
    /// Property names are matched case-sensitively; a missing property gives null, and a non-string
    /// value throws, which the caller catches.
    /// </summary>
    private static (string? name, string? instrumentationKey, string? description) ExtractFormFields(JsonElement element)
    {
        var name = element.TryGetProperty("Name", out var nameElement) ? nameElement.GetString() : null;
        var instrumentationKey = element.TryGetProperty("InstrumentationKey", out var instrumentationKeyElement) ? instrumentationKeyElement.GetString() : null;
        var description = element.TryGetProperty("Description", out var descriptionElement) ? descriptionElement.GetString() : null;

        // Returned in the order name, key, description, which ParseFormData and SaveConfigAsync
        // deconstruct positionally.
        return (name, instrumentationKey, description);
    }

    /// <summary>
    /// Finds subscription by ID.
    /// </summary>
    private SubscriptionSettings? FindSubscription(string subscriptionId) =>
        AgentHelper.GetSubscriptionById(subscriptionId, _settings);

    /// <summary>
    /// Finds subscription by display name.
    /// </summary>
    private SubscriptionSettings? FindSubscriptionByDisplayName(string displayName) =>
        AgentHelper.GetSubscription(displayName, _settings);


    #endregion
}
