/*
 * Builds display models and runs start, stop and detail actions for Azure Container Apps and their
 * managed environments. Each method resolves the subscription from agent settings, opens a
 * per-subscription connection and reads resources through ContainerAppManager or
 * EnvironmentManager. The two details models start from empty defaults, overwrite them from the
 * fetched resource, and log fetch failures as warnings so a partly empty model is still returned.
 * The logs model takes a one-off snapshot of a running replica's console through the Container
 * Apps log stream endpoint, then filters and pages it locally, with page 1 holding the most recent
 * lines. Resolved stream targets (URL, bearer token, replica) sit in a static cache keyed by
 * container app id for three minutes, so repeated paging and filtering reuse them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.Identity;
using Azure.ResourceManager;
using Azure.ResourceManager.AppContainers;
using Azure.ResourceManager.AppContainers.Models;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Templates.AdditionalParameters;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ContainerApps;

namespace Gallerel.Agent.Azure.Services.Actions;

public class ContainerAppActionService : IContainerAppActionService
{
	private readonly ILogger<ContainerAppActionService> _logger;
	private readonly IAzureApiConnectionFactory _connectionFactory;
	/// <summary>
	/// Passed into AgentHelper on each call to resolve the subscription named by an application
	/// name or subscription id.
	/// </summary>
	private readonly IOptionsMonitor<AgentSettingsModel> _settings;
	/// <summary>
	/// Supplies the subscription display name shown in every model, given the subscription's own
	/// display name and id (both null when no subscription was found).
	/// </summary>
	private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
	/// <summary>
	/// Turns resource ids into portal links; a null link is stored as an empty string in every
	/// model below.
	/// </summary>
	private readonly IAzurePortalLinkService _portalLinkService;

	/// <summary>
	/// Number of raw console lines fetched from Azure for the live log viewer.
	/// </summary>
	private const int LogBufferLines = 300;

	/// <summary>
	/// Upper bound for the tailLines requested from the container log stream endpoint.
	/// </summary>
	private const int MaxAzureTailLines = 300;

	/// <summary>
	/// Number of log lines rendered on each page of the log viewer.
	/// </summary>
	private const int LogPageSize = 50;

	/// <summary>
	/// One client shared by every instance for log snapshot requests. The bearer token is set on
	/// each request rather than on the client, so apps with different tokens can share it.
	/// </summary>
	private static readonly HttpClient LogStreamHttpClient = new();
	/// <summary>
	/// Process-wide cache of resolved log stream targets keyed by the full container app resource
	/// id. Expired entries are overwritten on the next request, and an entry is removed when a
	/// snapshot error message contains 401 or 403. Being static, it is shared by all instances of
	/// this service.
	/// </summary>
	private static readonly ConcurrentDictionary<string, LogStreamTarget> StreamTargetCache = new();

	/// <summary>
	/// Immutable target for the console log snapshot endpoint: the resolved stream URL,
	/// a bearer token for it, the replica it reads from and when it expires.
	/// </summary>
	private sealed record LogStreamTarget(string Url, string Token, string ReplicaName, DateTimeOffset ExpiresAt);

    /// <summary>
    /// Only stores its dependencies; no Azure call happens until a method runs.
    /// </summary>
    public ContainerAppActionService(
		ILogger<ContainerAppActionService> logger,
		IAzureApiConnectionFactory connectionFactory,
		IOptionsMonitor<AgentSettingsModel> settings,
		ISubscriptionDisplayNameCache subscriptionDisplayNameCache,
		IAzurePortalLinkService portalLinkService)
	{
		_logger = logger;
		_connectionFactory = connectionFactory;
		_settings = settings;
		_subscriptionDisplayNameCache = subscriptionDisplayNameCache;
		_portalLinkService = portalLinkService;
	}

	/// <inheritdoc />
	public Task<object> GetDetailsViewModelAsync(
		string resourceName,
		string applicationName,
		CancellationToken cancellationToken = default)
	{
		_logger.LogDebug(
			"Getting Container App details view model for {ResourceName} in {ApplicationName}",
			resourceName,
			applicationName);

		try
		{
			// The code reads the resource group from the second part. A null subscription means no
			// Azure call is made and the model keeps all its defaults.
			var (parts, subscription) = AgentHelper.ParseApplicationName(
				applicationName,
				_settings,
				createPlaceholderSubscriptionForResourceId: false);

			var subscriptionDisplayName = parts.Length > 0 ? parts[0] : string.Empty;
			var resourceGroupName = parts.Length > 1 ? parts[1] : string.Empty;

			// Every field starts with an empty or zero default, so the model can be built when the
			// subscription is unknown, the app is missing, or the fetch below throws.
			var icon = "fa-cube";
			var provisioningState = string.Empty;
			var location = string.Empty;
			var environmentName = string.Empty;
			var portalUrl = string.Empty;
			var runningStatus = string.Empty;
			var state = string.Empty;
			var isRunning = false;
			var provisioningIsSucceeded = false;
			var managedEnvironmentId = string.Empty;
			var subscriptionId = string.Empty;
			var tenantId = string.Empty;

			var minReplicas = 0;
			var maxReplicas = 0;
			var cpuLimit = 0.0;
			var memoryLimit = string.Empty;
			var activeRevisionsMode = string.Empty;
			var ingressEnabled = false;
			var ingressExternal = false;
			var ingressTargetPort = 0;
			var ingressTransport = string.Empty;
			var ingressFqdn = string.Empty;
			var latestRevisionName = string.Empty;
			var latestRevisionFqdn = string.Empty;
			var containerImages = new List<string>();
			var workloadProfileName = string.Empty;
			var identityEnabled = false;
			var identityType = string.Empty;
			var currentReplicaCount = 0;
			var desiredReplicaCount = 0;
			var hasReplicas = false;
			var replicaCount = 0;
			var revisionCount = 0;
			var applicationUrl = string.Empty;
			var customDomainVerificationId = string.Empty;
			var outboundIpAddresses = string.Empty;

			var displayItems = new List<object>();

			if (subscription != null)
			{
				// Azure failures in this block are logged only as warnings. The method still
				// returns a model holding whatever fields were set before the exception.
				try
				{
					var connection = _connectionFactory.CreateForSubscription(subscription);
					var manager = new ContainerAppManager(connection, subscription.SubscriptionId);
					var containerApp = manager.GetContainerApp(resourceGroupName, resourceName);

					if (containerApp != null)
					{
						location = AzureLocationHelper.GetLocationDisplayName(
							_connectionFactory,
							_logger,
							subscription,
							containerApp.Location ?? string.Empty);
						portalUrl = _portalLinkService.GetResourcePortalUrl(containerApp.Id) ?? string.Empty;
						subscriptionId = subscription.SubscriptionId;
						tenantId = subscription.TenantId;

						// Tags become key/value display items. Keys containing "hidden-link" are
						// dropped and the rest are sorted by key descending, so a tag "b" is
						// listed before "a". Null tags give an empty list.
						displayItems = (containerApp.Tags ?? new Dictionary<string, string>())
							.Where(t => !t.Key.Contains("hidden-link"))
							.OrderByDescending(t => t.Key)
							.Select(t => (object)new { Key = t.Key, Value = t.Value })
							.ToList();

						if (containerApp.Identity != null)
						{
							identityType = containerApp.Identity.Type ?? string.Empty;
							// Identity counts as enabled for any non-empty type other than "None",
							// compared case-insensitively. A "SystemAssigned" type gives true,
							// while a missing or "none" type gives false.
							identityEnabled = !string.IsNullOrEmpty(identityType)
								&& !string.Equals(identityType, "None", StringComparison.OrdinalIgnoreCase);
						}

						if (containerApp.Properties != null)
						{
							customDomainVerificationId = containerApp.Properties.CustomDomainVerificationId ?? string.Empty;
							provisioningState = containerApp.Properties.ProvisioningState ?? string.Empty;
							runningStatus = containerApp.Properties.RunningStatus ?? string.Empty;
							isRunning = string.Equals(runningStatus, "Running", StringComparison.OrdinalIgnoreCase);
							provisioningIsSucceeded = string.Equals(
								provisioningState,
								"Succeeded",
								StringComparison.OrdinalIgnoreCase);
							// When the status matches "Running" in any casing, state shows
							// "Running" and the icon is the success check. Otherwise both use the
							// raw status, and MapRunningStatusIcon compares it case-sensitively.
							state = isRunning ? "Running" : runningStatus;

							icon = isRunning
								? "fa-check-circle text-success"
								: MapRunningStatusIcon(runningStatus);

							workloadProfileName = containerApp.Properties.WorkloadProfileName ?? string.Empty;
							latestRevisionName = containerApp.Properties.LatestRevisionName ?? string.Empty;
							latestRevisionFqdn = containerApp.Properties.LatestRevisionFqdn ?? string.Empty;

							// The managed environment id is preferred over the environment id. The
							// environment name is the last path segment, so an id ending in
							// /managedEnvironments/env-a gives env-a. A value with no slash leaves
							// the name empty.
							var envSource = containerApp.Properties.ManagedEnvironmentId
								?? containerApp.Properties.EnvironmentId
								?? string.Empty;
							if (!string.IsNullOrWhiteSpace(envSource) && envSource.Contains('/'))
							{
								environmentName = envSource.Split('/')[^1];
							}

							// Despite its name, this holds a portal link made by prefixing the raw
							// environment resource id. It stays empty when neither id is present.
							managedEnvironmentId = !string.IsNullOrWhiteSpace(envSource)
								? "https://portal.azure.com/#resource" + envSource
								: string.Empty;

							// Outbound addresses are joined with bare commas and no spaces; a null
							// list gives an empty string.
							outboundIpAddresses = string.Join(
								",",
								containerApp.Properties.OutboundIpAddresses ?? new List<string>());

							if (containerApp.Properties.Configuration != null)
							{
								activeRevisionsMode = containerApp.Properties.Configuration.ActiveRevisionsMode ?? string.Empty;

								if (containerApp.Properties.Configuration.Ingress != null)
								{
									// Ingress counts as enabled exactly when the configuration
									// carries an ingress block. The application URL is the bare
									// ingress FQDN, so it is empty when there is no ingress.
									ingressEnabled = true;
									ingressFqdn = containerApp.Properties.Configuration.Ingress.Fqdn ?? string.Empty;
									applicationUrl = ingressFqdn;
									ingressExternal = containerApp.Properties.Configuration.Ingress.External;
									ingressTargetPort = containerApp.Properties.Configuration.Ingress.TargetPort;
									ingressTransport = containerApp.Properties.Configuration.Ingress.Transport ?? string.Empty;
								}
							}

							if (containerApp.Properties.Template != null)
							{
								if (containerApp.Properties.Template.Containers != null)
								{
									// Only containers with a non-blank image are listed, in
									// template order.
									containerImages = containerApp.Properties.Template.Containers
										.Where(c => !string.IsNullOrWhiteSpace(c.Image))
										.Select(c => c.Image)
										.ToList();

									// CPU and memory come from the first container only, so an app
									// with several containers shows just that container's limits.
									var firstContainer = containerApp.Properties.Template.Containers.FirstOrDefault();
									if (firstContainer?.Resources != null)
									{
										cpuLimit = firstContainer.Resources.Cpu;
										memoryLimit = firstContainer.Resources.Memory ?? string.Empty;
									}
								}

								if (containerApp.Properties.Template.Scale != null)
								{
									// A missing minimum replica count is shown as 0.
									minReplicas = containerApp.Properties.Template.Scale.MinReplicas ?? 0;
									maxReplicas = containerApp.Properties.Template.Scale.MaxReplicas;
									desiredReplicaCount = maxReplicas;
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					_logger.LogWarning(
						ex,
						"Failed to fetch Container App '{ResourceName}'",
						resourceName);
				}
			}

			var model = new
			{
				// Header
				Icon = icon,
				State = state,
				ResourceName = resourceName,
				ResourceType = "Container App",
				EnvironmentName = environmentName,
				PortalUrl = portalUrl,

				// Summary
				SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(
					subscription?.DisplayName,
					subscription?.SubscriptionId),
				SubscriptionId = subscriptionId,
				TenantId = tenantId,
				ResourceGroupName = resourceGroupName,
				Location = location,
				CustomDomainVerificationId = customDomainVerificationId,
				IsRunning = isRunning,
				RunningStatus = runningStatus,
				Status = runningStatus,
				ProvisioningIsSucceeded = provisioningIsSucceeded,
				ProvisioningState = provisioningState,
				CurrentReplicaCount = currentReplicaCount,
				DesiredReplicaCount = desiredReplicaCount,
				MinReplicaCount = minReplicas,
				MaxReplicaCount = maxReplicas,
				CpuLimit = cpuLimit,
				MemoryLimit = memoryLimit,
				ActiveRevisionsMode = activeRevisionsMode,

				// Networking
				IngressEnabled = ingressEnabled,
				IngressExternal = ingressExternal,
				IngressTargetPort = ingressTargetPort,
				IngressTransport = ingressTransport,
				IngressFqdn = ingressFqdn,
				LatestRevisionName = latestRevisionName,
				LatestRevisionFqdn = latestRevisionFqdn,
				ContainerImages = containerImages,
				WorkloadProfileName = workloadProfileName,

				// Identity
				IdentityEnabled = identityEnabled,
				IdentityType = identityType,

				// Replicas
				HasReplicas = hasReplicas,
				ReplicaCount = replicaCount,
				RevisionCount = revisionCount,

				// Addresses
				OutboundIpAddresses = outboundIpAddresses,
				ApplicationUrl = applicationUrl,
				ManagedEnvironmentId = managedEnvironmentId,

				// Azure Resource Tags
				DisplayItems = displayItems,
				Note = string.Empty
			};

			// The work runs synchronously and the model is wrapped in a completed task to fit the
			// async signature.
			return Task.FromResult<object>(model);
		}
		catch (Exception ex)
		{
			_logger.LogError(
				ex,
				"Error getting Container App details view model for {ResourceName}",
				resourceName);
			// Errors outside the inner fetch, such as a failure while parsing the application name
			// or building the model, are logged and rethrown to the caller.
			throw;
		}
	}

    /// <inheritdoc />
    public Task<object> GetEnvironmentDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Getting Container App Environment details view model for {ResourceName} in {ApplicationName}",
            resourceName,
            applicationName);

        try
        {
            // Same parsing as the app view. The resource group again comes from the second part,
            // and a null subscription skips both fetch blocks.
            var (parts, subscription) = AgentHelper.ParseApplicationName(
                applicationName,
                _settings,
                createPlaceholderSubscriptionForResourceId: false);

            var subscriptionDisplayName = parts.Length > 0 ? parts[0] : string.Empty;
            var resourceGroupName = parts.Length > 1 ? parts[1] : string.Empty;

            // Defaults let the model be returned when the environment or its app list cannot be
            // fetched.
            var icon = "fa-layer-group";
            var provisioningState = string.Empty;
            var location = string.Empty;
            var isActive = false;
            var defaultDomain = string.Empty;
            var staticIp = string.Empty;
            var zoneRedundant = false;
            var zoneRedundancyState = false;
            var currentCapacity = 0;
            var environmentPortalUrl = string.Empty;
            var state = string.Empty;
            var vnetConfiguration = string.Empty;
            var logAnalyticsCustomerId = string.Empty;
            var daprAIInstrumentationKey = string.Empty;
            var kedaVersion = string.Empty;
            var daprVersion = string.Empty;
            var hasAvailableActions = false;
            var availableActionCount = 0;
            var pendingActionCount = 0;

            var workloadProfiles = new List<object>();
            var containerApps = new List<object>();
            var tags = new Dictionary<string, string>();

            if (subscription != null)
            {
                // The connection and both managers are created outside the inner try blocks. A
                // failure while creating them therefore reaches the outer catch and is rethrown
                // instead of being logged as a warning.
                var connection = _connectionFactory.CreateForSubscription(subscription);
                var environmentManager = new EnvironmentManager(connection, subscription.SubscriptionId);
                var containerAppManager = new ContainerAppManager(connection, subscription.SubscriptionId);

                try
                {
                    // The environment lookup and the app listing are separate try blocks, so a
                    // failed environment fetch still lets the app list load, and the reverse.
                    var environment = environmentManager.GetEnvironment(resourceGroupName, resourceName);

                    if (environment != null)
                    {
                        location = AzureLocationHelper.GetLocationDisplayName(
                            _connectionFactory,
                            _logger,
                            subscription,
                            environment.Location ?? string.Empty);
                        environmentPortalUrl = _portalLinkService.GetResourcePortalUrl(environment.Id) ?? string.Empty;
                        tags = environment.Tags ?? new Dictionary<string, string>();

                        if (environment.Properties != null)
                        {
                            kedaVersion = environment.Properties.KedaConfiguration?.Version ?? string.Empty;
                            daprVersion = environment.Properties.DaprConfiguration?.Version ?? string.Empty;

                            provisioningState = environment.Properties.ProvisioningState ?? string.Empty;
                            // The environment is active only when provisioning is "Succeeded" in
                            // any casing, while state shows the raw provisioning state.
                            isActive = string.Equals(
                                provisioningState,
                                "Succeeded",
                                StringComparison.OrdinalIgnoreCase);

                            state = provisioningState;
                            // Non-succeeded states go to MapProvisioningStateIcon, which compares
                            // case-sensitively.
                            icon = isActive
                                ? "fa-check-circle text-success"
                                : MapProvisioningStateIcon(provisioningState);

                            defaultDomain = environment.Properties.DefaultDomain ?? string.Empty;
                            staticIp = environment.Properties.StaticIp ?? string.Empty;
                            zoneRedundant = environment.Properties.ZoneRedundant;

                            // The network configuration is shown through its ToString text, or
                            // empty when absent.
                            vnetConfiguration = environment.Properties.VnetConfiguration?.ToString() ?? string.Empty;

                            if (environment.Properties.AppLogsConfiguration?.LogAnalyticsConfiguration != null)
                            {
                                logAnalyticsCustomerId = environment.Properties.AppLogsConfiguration.LogAnalyticsConfiguration.CustomerId ?? string.Empty;
                            }

                            // If we have a Dapr instrumentation key, that could be useful to show that it's configured
                            if (environment.Properties.DaprAIInstrumentationKey != null)
                            {
                                daprAIInstrumentationKey = environment.Properties.DaprAIInstrumentationKey;
                            }

                            if (environment.Properties.WorkloadProfiles != null)
                            {
                                // Each workload profile keeps only its name and type. The minimum
                                // and maximum counts are fixed at 0.
                                workloadProfiles = environment.Properties.WorkloadProfiles
                                    .Select(wp => (object)new
                                    {
                                        Name = wp.Name ?? string.Empty,
                                        WorkloadProfileType = wp.WorkloadProfileType ?? string.Empty,
                                        MinimumCount = 0,
                                        MaximumCount = 0
                                    })
                                    .ToList();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(
                        ex,
                        "Failed to fetch Container App Environment '{ResourceName}'",
                        resourceName);
                }

                try
                {
                    // Lists the container apps of the environment's resource group.
                    var allApps = containerAppManager.GetContainerApps(resourceGroupName, null);
                    if (allApps != null)
                    {
                        // Capacity counts only apps whose managed (or fallback) environment id
                        // ends with this environment's name, compared case-insensitively. Apps
                        // with no environment id are not counted.
                        currentCapacity = allApps.Count(a =>
                            (a.Properties?.ManagedEnvironmentId ?? a.Properties?.EnvironmentId)
                                ?.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase) == true);

                        // Every app returned for the resource group is listed with a portal link
                        // and a status badge, apart from the environment match used for the
                        // capacity count.
                        containerApps = allApps.Select(a =>
                        {
                            var runningStatus = a.Properties?.RunningStatus ?? string.Empty;
                            return (object)new
                            {
                                Name = a.Name ?? string.Empty,
                                PortalUrl = _portalLinkService.GetResourcePortalUrl(a.Id) ?? string.Empty,
                                RunningStatus = runningStatus,
                                BadgeIcon = MapContainerAppRunningStatusBadgeIcon(runningStatus)
                            };
                        }).ToList();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(
                        ex,
                        "Failed to fetch Container Apps for environment '{ResourceName}'",
                        resourceName);
                }
            }

            // Tags are filtered and sorted the same way as in the app view: keys containing
            // "hidden-link" are dropped and the rest sorted by key descending.
            var displayItems = tags
                .Where(t => !t.Key.Contains("hidden-link"))
                .OrderByDescending(t => t.Key)
                .Select(t => new { Key = t.Key, Value = t.Value })
                .ToArray();

            // The tenant comes from the subscription itself, so it is filled even when the
            // environment fetch failed.
            var model = new
            {
                // Header
                Icon = icon,
                State = state,
                ResourceName = resourceName,
                ResourceType = "Container App - Environment",
                DefaultDomain = defaultDomain,
                PortalUrl = environmentPortalUrl,

                // Summary
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(
                    subscription?.DisplayName,
                    subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = resourceGroupName,
                Location = location,
                IsActive = isActive,
                ProvisioningState = provisioningState,
                CurrentCapacity = currentCapacity,
                ContainerApps = containerApps,
                StaticIp = staticIp,

                // Zone configuration
                ZoneRedundant = zoneRedundant,
                ZoneRedundancyState = zoneRedundancyState,

                // Network Information
                VnetConfiguration = vnetConfiguration,

                // Logs
                LogAnalyticsCustomerId = logAnalyticsCustomerId,
                DaprAIInstrumentationKey = daprAIInstrumentationKey,
                KedaVersion = kedaVersion,
                DaprVersion = daprVersion,

                // Workload Profiles
                WorkloadProfiles = workloadProfiles,

                // Available Actions
                HasAvailableActions = hasAvailableActions,
                AvailableActionCount = availableActionCount,
                PendingActionCount = pendingActionCount,

                // Azure Resource Tags
                DisplayItems = displayItems,
                Note = string.Empty
            };

            // Completed task around a model built synchronously. The outer catch below rethrows
            // after logging.
            return Task.FromResult<object>(model);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Error getting Container App Environment details view model for {ResourceName}",
                resourceName);
            throw;
        }
    }

    /// <inheritdoc />
    public async Task<object> GetLogsViewModelAsync(
        string resourceName,
        string applicationName,
        ContainerAppLogsPaginationParameters? paginationParams = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Getting Container App logs view model for {ResourceName} in {ApplicationName}",
            resourceName,
            applicationName);

        // Missing pagination parameters or a page below 1 fall back to page 1. The filter is
        // trimmed, so a filter of only whitespace counts as no filter.
        var requestedPage = paginationParams != null && paginationParams.Page > 0 ? paginationParams.Page : 1;
        var filter = (paginationParams?.Filter ?? string.Empty).Trim();

        var (parts, subscription) = AgentHelper.ParseApplicationName(
            applicationName,
            _settings,
            createPlaceholderSubscriptionForResourceId: false);

        // The resource group is the second part of the application name, or empty when there is
        // none.
        var resourceGroupName = parts.Length > 1 ? parts[1] : string.Empty;

        var bufferedLines = new List<string>();
        var environmentName = string.Empty;
        var location = string.Empty;
        var portalUrl = string.Empty;
        var subscriptionId = string.Empty;
        var tenantId = string.Empty;
        var runningStatus = string.Empty;
        var isRunning = false;
        var isStopped = false;
        var replicaName = string.Empty;
        var message = string.Empty;

        // With no subscription nothing is fetched, and the model shows an empty log list with no
        // message.
        if (subscription != null)
        {
            subscriptionId = subscription.SubscriptionId;
            tenantId = subscription.TenantId;

            try
            {
                var connection = _connectionFactory.CreateForSubscription(subscription);
                var manager = new ContainerAppManager(connection, subscription.SubscriptionId);
                var containerApp = manager.GetContainerApp(resourceGroupName, resourceName);

                if (containerApp == null)
                {
                    // A missing app is reported through the message rather than an exception, and
                    // the log list stays empty.
                    message = $"Container App '{resourceName}' was not found.";
                }
                else
                {
                    location = AzureLocationHelper.GetLocationDisplayName(
                        _connectionFactory,
                        _logger,
                        subscription,
                        containerApp.Location ?? string.Empty);
                    portalUrl = _portalLinkService.GetResourcePortalUrl(containerApp.Id) ?? string.Empty;

                    runningStatus = containerApp.Properties?.RunningStatus ?? string.Empty;
                    isRunning = string.Equals(runningStatus, "Running", StringComparison.OrdinalIgnoreCase);

                    var envSource = containerApp.Properties?.ManagedEnvironmentId
                        ?? containerApp.Properties?.EnvironmentId
                        ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(envSource) && envSource.Contains('/'))
                    {
                        environmentName = envSource.Split('/')[^1];
                    }

                    if (!isRunning)
                    {
                        // A Container App that is not running has no output stream, so the log
                        // viewer explains this instead of calling the log stream endpoint.
                        isStopped = true;
                        // A blank status is treated the same as "Stopped". Any other non-running
                        // status is quoted in the message.
                        message = string.IsNullOrWhiteSpace(runningStatus)
                                  || string.Equals(runningStatus, "Stopped", StringComparison.OrdinalIgnoreCase)
                                      ? "This Container App is stopped, so there is no live log stream to show. Start the app to stream its console logs."
                                      : $"This Container App is not running (status: {runningStatus}), so there is no live log stream to show.";
                    }
                    else
                    {
                        (replicaName, bufferedLines, message) = await ReadLiveConsoleLogsAsync(
                            subscription,
                            containerApp.Id ?? string.Empty,
                            containerApp.Properties?.EventStreamEndpoint ?? string.Empty,
                            containerApp.Properties?.LatestRevisionName ?? string.Empty,
                            resourceName,
                            LogBufferLines,
                            cancellationToken);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in this block becomes a message built from the first non-blank line
                // of the exception text. That includes token, replica and HTTP errors and an
                // OperationCanceledException from the caller's token, since this catch takes every
                // exception.
                _logger.LogWarning(ex, "Failed to fetch live logs for Container App '{ResourceName}'", resourceName);
                message = $"Could not load the live log stream from Azure: {FirstLine(ex.Message)}";
            }
        }

        // Filter and paginate locally over the buffered console snapshot.
        var filteredLines = ApplyLogFilter(bufferedLines, filter);
        // Pages are counted over the filtered lines. With 120 lines and 50 per page, totalPages is
        // ceil(2.4) = 3. An empty list still gives one page, and a requested page beyond the last
        // is clamped to it.
        var totalPages = Math.Max(1, (int)Math.Ceiling(filteredLines.Count / (double)LogPageSize));
        var currentPage = Math.Clamp(requestedPage, 1, totalPages);
        // Pages count back from the end of the buffer, so page 1 holds the newest lines. With 120
        // lines, page 1 covers indices 70 to 119, page 2 covers 20 to 69, and page 3 covers 0 to
        // 19.
        var pageEndIndex = filteredLines.Count - (currentPage - 1) * LogPageSize;
        var pageStartIndex = Math.Max(0, pageEndIndex - LogPageSize);
        // An empty buffer gives start and end both 0, so an empty list is used instead of calling
        // GetRange with a zero length.
        var pageLines = pageEndIndex > pageStartIndex
            ? filteredLines.GetRange(pageStartIndex, pageEndIndex - pageStartIndex)
            : new List<string>();
        // Each line is wrapped in an object with a single Content property for the view.
        var logEntries = pageLines
            .Select(line => (object)new { Content = line })
            .ToList();

        // Pagination is built from the filtered count, so page numbers follow the active filter.
        // LastRefreshedAt is this call's UTC time as hours, minutes and seconds.
        return new
        {
            ResourceName = resourceName,
            ResourceType = "Container App",
            EnvironmentName = environmentName,
            PortalUrl = portalUrl,

            // Subscription and location context
            SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(
                subscription?.DisplayName,
                subscription?.SubscriptionId),
            SubscriptionId = subscriptionId,
            TenantId = tenantId,
            ResourceGroupName = resourceGroupName,
            Location = location,

            // Runtime status
            RunningStatus = runningStatus,
            IsRunning = isRunning,
            IsStopped = isStopped,
            ReplicaName = replicaName,

            // Log buffering
            LogBufferLines = LogBufferLines,
            LogPageSize = LogPageSize,

            // Filtering and pagination (local, over the buffered console snapshot)
            Filter = filter,
            HasFilter = filter.Length > 0,

            // Log content
            LogEntries = logEntries,
            HasLogEntries = logEntries.Count > 0,
            LogEntryCount = logEntries.Count,
            FilteredLogEntryCount = filteredLines.Count,
            BufferedLogEntryCount = bufferedLines.Count,

            // Pagination controls
            Pagination = ActionPaginationHelper.Build(
                filteredLines.Count,
                currentPage,
                LogPageSize,
                logEntries.Count),
            IsFirstPage = currentPage <= 1,

            LastRefreshedAt = DateTime.UtcNow.ToString("HH:mm:ss' UTC'"),

            Message = message,
            Note = string.Empty
        };
    }

    /// <summary>
    /// Case-insensitive substring match. An empty filter returns the same list instance rather than
    /// a copy.
    /// </summary>
    private static List<string> ApplyLogFilter(List<string> lines, string filter)
    {
        if (!string.IsNullOrEmpty(filter))
        {
            return lines
                .Where(line => line.Contains(filter, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        return lines;
    }

	/// <summary>
	/// Reads a snapshot of the replica's live console from the Container Apps log stream
	/// endpoint derived from the <c>eventStreamEndpoint</c> reported by the ARM resource
	/// (e.g. <c>.../containerApps/{app}/eventstream</c>). The resolved stream target is cached
	/// per Container App until it expires.
	/// </summary>
	private async Task<(string ReplicaName, List<string> Lines, string Message)> ReadLiveConsoleLogsAsync(
		SubscriptionSettings subscription,
		string containerAppId,
		string eventStreamEndpoint,
		string latestRevisionName,
		string containerAppName,
		int bufferLines,
		CancellationToken cancellationToken)
	{
		// This list is returned empty on every failure path; only the success path returns the
		// fetched lines.
		var lines = new List<string>();

		// All three values are needed to build the stream URL. If any is blank, the method returns
		// a user-facing message without calling Azure.
		if (string.IsNullOrWhiteSpace(containerAppId)
			|| string.IsNullOrWhiteSpace(eventStreamEndpoint)
			|| string.IsNullOrWhiteSpace(latestRevisionName))
		{
			return (string.Empty, lines, "Azure did not return a log stream endpoint for this Container App, so its live logs cannot be shown.");
		}

		// The replica and a control-plane auth token are cached briefly so paging and filtering
		// (which re-run the action) do not issue a fresh ARM call on every request.
		if (!StreamTargetCache.TryGetValue(containerAppId, out var target) || target.ExpiresAt <= DateTimeOffset.UtcNow)
		{
			// Runs on a cache miss or an expired entry. A failed resolution returns its message
			// and leaves the cache unchanged, so the next request tries again.
			var (resolvedTarget, resolveMessage) = await ResolveLogStreamTargetAsync(
				subscription,
				containerAppId,
				eventStreamEndpoint,
				latestRevisionName,
				containerAppName,
				bufferLines,
				cancellationToken);

			if (resolvedTarget is null)
			{
				return (string.Empty, lines, resolveMessage);
			}

			target = resolvedTarget;
			// The indexer replaces any expired entry. Two concurrent misses for the same app may
			// both resolve, and the later write remains.
			StreamTargetCache[containerAppId] = target;
		}

		// The snapshot is fetched on every call, even on a cache hit; only the target is cached,
		// never the lines.
		var (bufferedLines, snapshotMessage) = await FetchLogSnapshotAsync(
			target.Url,
			target.Token,
			bufferLines,
			cancellationToken);

		if (!string.IsNullOrEmpty(snapshotMessage))
		{
			// A 401/403 here usually means the token expired - drop the cached target so the
			// next call acquires a fresh one.
			if (snapshotMessage.Contains("401") || snapshotMessage.Contains("403"))
			{
				StreamTargetCache.TryRemove(containerAppId, out _);
			}

			// On failure the cached replica name is still returned with an empty list, so the view
			// can show which replica was tried.
			return (target.ReplicaName, lines, snapshotMessage);
		}

		// Success returns the replica name and the parsed lines with an empty message, which the
		// caller treats as no error.
		return (target.ReplicaName, bufferedLines, string.Empty);
	}

	private async Task<(LogStreamTarget? Target, string Message)> ResolveLogStreamTargetAsync(
		SubscriptionSettings subscription,
		string containerAppId,
		string eventStreamEndpoint,
		string latestRevisionName,
		string containerAppName,
		int bufferLines,
		CancellationToken cancellationToken)
	{
		// Credentials are built from the subscription's tenant, client id and client secret, and a
		// new ARM client is created for each resolution. This runs only on cache misses.
		var credential = AzureCredentialHelper.CreateCredential(
			subscription.TenantId,
			subscription.ClientId,
			subscription.ClientSecret);  // pragma: allowlist secret

		var armClient = AzureCredentialHelper.CreateArmClient(credential);
		var containerAppResource = armClient.GetContainerAppResource(new ResourceIdentifier(containerAppId));

		// The token comes from the container app resource and becomes the bearer for the log
		// stream endpoint. A failure here is not caught in this method and reaches the handler in
		// GetLogsViewModelAsync.
		var authToken = await containerAppResource.GetAuthTokenAsync(cancellationToken);
		var bearerToken = authToken.Value.Token;
		var replicaName = string.Empty;
		var containerName = string.Empty;

		// A Container App can run several replicas; stream logs from the first one of
		// its latest revision. Replica enumeration needs list rights, so a failure
		// here is logged and tolerated.
		try
		{
			// Looks up the latest revision by name, then takes only the first replica and that
			// replica's first container. A revision with no replicas leaves both names empty.
			var revisionResponse = await containerAppResource
				.GetContainerAppRevisions()
				.GetAsync(latestRevisionName, cancellationToken);

			var replicas = revisionResponse.Value.GetContainerAppReplicas()
				.GetAllAsync(cancellationToken);

			await foreach (var replica in replicas)
			{
				replicaName = replica.Data?.Name ?? string.Empty;
				containerName = replica.Data?.Containers?.FirstOrDefault()?.Name ?? string.Empty;
				break;
			}
		}
		catch (Exception ex)
		{
			_logger.LogWarning(
				ex,
				"Unable to list replicas for Container App '{ContainerApp}' revision '{Revision}'",
				containerAppName,
				latestRevisionName);
		}

		// Without a replica no URL can be built, so a null target is returned with a retry
		// message. This also covers a replica listing that failed above.
		if (string.IsNullOrWhiteSpace(replicaName))
		{
			return (null, "The Container App is running but has no active replica to stream logs from yet. Try again in a moment.");
		}

		if (string.IsNullOrWhiteSpace(containerName))
		{
			// When the replica reports no container name, the app name is used for the container
			// path segment.
			containerName = containerAppName;
		}

		// Build the revision/replica/container-scoped log stream URL from the base of the
		// event stream endpoint.
		var baseEndpoint = eventStreamEndpoint;
		// The base is the endpoint cut at its last "/eventstream", so
		// .../containerApps/app/eventstream becomes .../containerApps/app. When the marker is
		// missing or sits at index 0, the endpoint is used as is.
		var eventStreamMarker = baseEndpoint.LastIndexOf("/eventstream", StringComparison.OrdinalIgnoreCase);
		if (eventStreamMarker > 0)
		{
			baseEndpoint = baseEndpoint.Substring(0, eventStreamMarker);
		}

		// The requested tail is kept between 1 and MaxAzureTailLines: 300 stays 300, 500 becomes
		// 300, and 0 becomes 1.
		var effectiveTailLines = Math.Clamp(bufferLines, 1, MaxAzureTailLines);
		// Revision, replica and container names are each escaped as path segments. The query asks
		// for a non-following, text-output tail of effectiveTailLines lines.
		var streamUrl =
			$"{baseEndpoint}/revisions/{Uri.EscapeDataString(latestRevisionName)}" +
			$"/replicas/{Uri.EscapeDataString(replicaName)}" +
			$"/containers/{Uri.EscapeDataString(containerName)}" +
			$"/logstream?follow=false&tailLines={effectiveTailLines}&output=text";

		// Expiry is set three minutes from resolution, independent of any expiry the token itself
		// carries.
		return (
			new LogStreamTarget(
				streamUrl,
				bearerToken,
				replicaName,
				// Control-plane tokens are short-lived; re-acquire well before expiry.
				DateTimeOffset.UtcNow.AddMinutes(3)),
			string.Empty);
	}

	private static async Task<(List<string> Lines, string Message)> FetchLogSnapshotAsync(
		string logStreamUrl,
		string authToken,
		int bufferLines,
		CancellationToken cancellationToken)
	{
		// The token is set on this request only, which keeps the shared client free of per-app
		// state.
		using var request = new HttpRequestMessage(HttpMethod.Get, logStreamUrl);
		request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

		// The endpoint is designed for streaming, so cap how long the snapshot may run.
		using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
		// The linked source cancels on the caller's token or after 15 seconds, whichever comes
		// first. It covers both sending the request and reading the body.
		timeout.CancelAfter(TimeSpan.FromSeconds(15));

		try
		{
			using var response = await LogStreamHttpClient.SendAsync(request, timeout.Token);
			var body = await response.Content.ReadAsStringAsync(timeout.Token);

			// A non-success status gives an empty list and a message with the numeric and named
			// status plus the first body line, such as "403 (Forbidden)". ReadLiveConsoleLogsAsync
			// looks for those numbers to drop the cached target.
			if (!response.IsSuccessStatusCode)
			{
				return (new List<string>(), $"The Azure log stream returned {(int)response.StatusCode} ({response.StatusCode}). {FirstLine(body)}");
			}

			return (ParseConsoleLogLines(body, bufferLines), string.Empty);
		}
		catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
		{
			// Only the internal timeout is turned into a message. If the caller's token was
			// cancelled, the filter fails and the exception propagates upward.
			return (new List<string>(), "Timed out while reading the live log stream from Azure.");
		}
	}

	private static List<string> ParseConsoleLogLines(string body, int bufferLines)
	{
		// An empty or whitespace-only body means no lines and no error.
		if (string.IsNullOrWhiteSpace(body))
		{
			return new List<string>();
		}

		// Normalises line endings, drops blank lines and trims trailing whitespace. The body
		// "a\r\n\r\nb  \nc" gives a, b and c.
		var lines = body
			.Replace("\r\n", "\n")
			.Split('\n')
			.Where(l => !string.IsNullOrWhiteSpace(l))
			.Select(l => l.TrimEnd())
			.ToList();

		// tailLines is applied server-side; keep only the most recent lines afterwards
		// as a safety net in case the endpoint ignores it.
		if (lines.Count > bufferLines)
		{
			// With 320 lines and a buffer of 300, the first 20 are skipped, which keeps the newest
			// lines.
			lines = lines.Skip(lines.Count - bufferLines).ToList();
		}

		return lines;
	}

	private static string FirstLine(string? value)
	{
		// Returns the first non-blank line, trimmed. Null or an all-blank value gives an empty
		// string, which keeps multi-line exception text and response bodies short in messages.
		return (value ?? string.Empty)
			.Replace("\r\n", "\n")
			.Split('\n')
			.FirstOrDefault(l => !string.IsNullOrWhiteSpace(l))
			?.Trim() ?? string.Empty;
	}

    // -------------------------------------------------------------------------
    // Action Methods
    // -------------------------------------------------------------------------

    /// <inheritdoc />
    public Task<ContainerAppDetailsResult> GetDetailsAsync(
		string containerAppId,
		string subscriptionId,
		CancellationToken cancellationToken = default)
	{
		_logger.LogInformation(
			"Getting details for Container App '{ContainerAppId}' (subscription: {SubscriptionId})",
			containerAppId, subscriptionId);

		// Inputs are checked in order: app id, subscription id, then a configured subscription,
		// each with its own failed result.
		if (string.IsNullOrWhiteSpace(containerAppId))
		{
			return Task.FromResult(ContainerAppDetailsResult.Failed(containerAppId ?? string.Empty, "Container App ID is required", "The containerAppId parameter cannot be null or empty."));
		}

		if (string.IsNullOrWhiteSpace(subscriptionId))
		{
			return Task.FromResult(ContainerAppDetailsResult.Failed(containerAppId, "Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
		}

		var subscription = FindSubscription(subscriptionId);
		if (subscription == null)
		{
			return Task.FromResult(ContainerAppDetailsResult.Failed(containerAppId, $"Subscription '{subscriptionId}' not found in configuration"));
		}

		try
		{
			// The resource group is the segment after "resourceGroups", matched
			// case-insensitively. For
			// /subscriptions/s/resourceGroups/rg/providers/Microsoft.App/containerApps/app this
			// gives rg and the app name app.
			var parts = containerAppId.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			var resourceGroupIndex = Array.FindIndex(parts, part => string.Equals(part, "resourceGroups", StringComparison.OrdinalIgnoreCase));
			var resourceGroupName = resourceGroupIndex >= 0 && parts.Length > resourceGroupIndex + 1 ? parts[resourceGroupIndex + 1] : string.Empty;
			// An id with no "resourceGroups" segment leaves the resource group empty. An input
			// without slashes is taken whole as the app name.
			var containerAppName = parts.Length > 0 ? parts[^1] : containerAppId;

			var connection = _connectionFactory.CreateForSubscription(subscription);
			var manager = new ContainerAppManager(connection, subscription.SubscriptionId);
			var containerApp = manager.GetContainerApp(resourceGroupName, containerAppName);

			// A missing app becomes a failed result with no exception detail.
			if (containerApp == null)
			{
				return Task.FromResult(ContainerAppDetailsResult.Failed(containerAppId, $"Container App '{containerAppId}' not found"));
			}

			var envSource = containerApp.Properties?.ManagedEnvironmentId ?? containerApp.Properties?.EnvironmentId ?? string.Empty;
			// Uses the same environment rule as the details view: the last path segment of the
			// managed or fallback environment id, or empty when there is no slash.
			var environmentName = string.IsNullOrWhiteSpace(envSource) || !envSource.Contains('/') ? string.Empty : envSource.Split('/')[^1];

			// Arguments are mostly positional, so their order must match
			// ContainerAppDetailsResult.Succeeded. Images exclude blank entries, and CPU comes
			// from the first container only.
			var result = ContainerAppDetailsResult.Succeeded(
				containerAppId,
				$"Successfully retrieved Container App '{containerApp.Name}'",
				containerApp.Name,
				containerApp.ResourceGroupName,
				containerApp.SubscriptionId,
				containerApp.Location,
				environmentName: environmentName,
				envSource,
				containerApp.Properties?.ProvisioningState,
				containerApp.Properties?.RunningStatus,
				containerApp.Properties?.Template?.Scale?.MinReplicas,
				containerApp.Properties?.Template?.Scale?.MaxReplicas,
				containerApp.Properties?.Template?.Scale?.MinReplicas, // Same as min replicas
				containerApp.Properties?.Template?.Scale?.MaxReplicas, // Same as max replicas
				containerApp.Properties?.Configuration?.ActiveRevisionsMode,
				containerApp.Properties?.LatestRevisionName,
				containerApp.Properties?.LatestRevisionFqdn,
				containerApp.Properties?.Configuration?.Ingress != null,
				containerApp.Properties?.Configuration?.Ingress?.TargetPort,
				containerApp.Properties?.Configuration?.Ingress?.External,
				containerApp.Properties?.Configuration?.Ingress?.Transport,
				containerApp.Properties?.Configuration?.Ingress?.Fqdn,
				containerApp.Properties?.Template?.Containers?.Where(c => !string.IsNullOrWhiteSpace(c.Image)).Select(c => c.Image).ToList() ?? new List<string>(),
				containerApp.Properties?.Template?.Containers?.FirstOrDefault()?.Resources?.Cpu,
				null,
				containerApp.Properties?.WorkloadProfileName,
				containerApp.Identity?.Type,
				containerApp.Tags,
				containerApp.SystemData?.CreatedAt,
				containerApp.SystemData?.LastModifiedAt);

			// Completed task around a result built synchronously.
			return Task.FromResult(result);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error getting details for Container App '{ContainerAppId}'", containerAppId);
			// Exceptions become a failed result carrying the exception message as detail, so this
			// method does not throw for Azure errors.
			return Task.FromResult(ContainerAppDetailsResult.Failed(containerAppId, $"Failed to get details for Container App '{containerAppId}'", ex.Message));
		}
	}

	/// <inheritdoc />
	public Task<ContainerAppDetailsResult> StartAsync(
		string containerAppName,
		string subscriptionId,
		string resourceGroupName,
		CancellationToken cancellationToken = default)
	{
		_logger.LogInformation(
			"Starting Container App '{ContainerAppName}' (subscription: {SubscriptionId}, resourceGroup: {ResourceGroupName})",
			containerAppName, subscriptionId, resourceGroupName);

		// An unknown subscription gives a failed result before any connection is made.
		var subscription = FindSubscription(subscriptionId);
		if (subscription is null)
		{
			return Task.FromResult(ContainerAppDetailsResult.Failed(
				containerAppName,
				$"Subscription '{subscriptionId}' not found in configuration"));
		}

		try
		{
			var connection = _connectionFactory.CreateForSubscription(subscription);
			var manager = new ContainerAppManager(connection, subscription.SubscriptionId);

			// Start reports success as a boolean. False gives a failed result without an
			// exception.
			var success = manager.Start(resourceGroupName, containerAppName);

			if (!success)
				return Task.FromResult(ContainerAppDetailsResult.Failed(
					containerAppName,
					$"Failed to start Container App '{containerAppName}'"));

			// The success result holds only the names and a "Running" status. The other details
			// stay null rather than being read again from Azure.
			return Task.FromResult(ContainerAppDetailsResult.Succeeded(
				containerAppName,
				$"Container App '{containerAppName}' started successfully",
				containerAppName,
				resourceGroupName,
				subscriptionId,
				null,
				null,
				null,
				null,
				"Running"));
		}
		catch (Exception ex)
		{
			// Exceptions from the connection or the start call are logged and returned as a failed
			// result carrying the exception message.
			_logger.LogError(ex, "Error starting Container App '{ContainerAppName}'", containerAppName);
			return Task.FromResult(ContainerAppDetailsResult.Failed(
				containerAppName,
				$"Failed to start Container App '{containerAppName}'",
				ex.Message));
		}
	}

	/// <inheritdoc />
	public Task<ContainerAppDetailsResult> StopAsync(
		string containerAppName,
		string subscriptionId,
		string resourceGroupName,
		CancellationToken cancellationToken = default)
	{
		_logger.LogInformation(
			"Stopping Container App '{ContainerAppName}' (subscription: {SubscriptionId}, resourceGroup: {ResourceGroupName})",
			containerAppName, subscriptionId, resourceGroupName);

		// An unknown subscription gives a failed result before any connection is made.
		var subscription = FindSubscription(subscriptionId);
		if (subscription is null)
		{
			return Task.FromResult(ContainerAppDetailsResult.Failed(
				containerAppName,
				$"Subscription '{subscriptionId}' not found in configuration"));
		}

		try
		{
			var connection = _connectionFactory.CreateForSubscription(subscription);
			var manager = new ContainerAppManager(connection, subscription.SubscriptionId);

			// Stop reports success as a boolean. False gives a failed result without an exception.
			var success = manager.Stop(resourceGroupName, containerAppName);

			if (!success)
				return Task.FromResult(ContainerAppDetailsResult.Failed(
					containerAppName,
					$"Failed to stop Container App '{containerAppName}'"));

			// The success result holds only the names and a "Stopped" status. The other details
			// stay null rather than being read again from Azure.
			return Task.FromResult(ContainerAppDetailsResult.Succeeded(
				containerAppName,
				$"Container App '{containerAppName}' stopped successfully",
				containerAppName,
				resourceGroupName,
				subscriptionId,
				null,
				null,
				null,
				null,
				"Stopped"));
		}
		catch (Exception ex)
		{
			// Exceptions from the connection or the stop call are logged and returned as a failed
			// result carrying the exception message.
			_logger.LogError(ex, "Error stopping Container App '{ContainerAppName}'", containerAppName);
			return Task.FromResult(ContainerAppDetailsResult.Failed(
				containerAppName,
				$"Failed to stop Container App '{containerAppName}'",
				ex.Message));
		}
	}

	// -------------------------------------------------------------------------
	// Private Helper Methods
	// -------------------------------------------------------------------------

	private SubscriptionSettings? FindSubscription(string subscriptionId)
		=> AgentHelper.GetSubscriptionById(subscriptionId, _settings);

	/// <summary>
	/// Looks a subscription up by its display name through AgentHelper, using the current agent
	/// settings.
	/// </summary>
	private SubscriptionSettings? FindSubscriptionByDisplayName(string displayName) => AgentHelper.GetSubscription(displayName, _settings);

    /// <summary>
    /// Matches are case-sensitive. Unknown or differently cased states fall back to the plain cube
    /// icon.
    /// </summary>
    private static string MapProvisioningStateIcon(string state) => state switch
	{
		"Succeeded" => "fa-check-circle text-success",
		"Failed" or "Canceled" => "fa-times-circle text-danger",
		"Creating" or "Updating" or "Deleting" => "fa-spinner fa-spin text-info",
		_ => "fa-cube"
	};

	/// <summary>
	/// Matches are case-sensitive. Any other status, including a blank one, gets the muted circle
	/// icon.
	/// </summary>
	private static string MapRunningStatusIcon(string status) => status switch
	{
		"Running" => "fa-check-circle text-success",
		"Stopped" => "fa-stop-circle text-danger",
		_ => "fa-circle text-muted"
	};

    /// <summary>
    /// Env app list badge (FontAwesome Free): Running ready check, Stopped terminated state, unknown fallback.
    /// </summary>
    private static string MapContainerAppRunningStatusBadgeIcon(string? status) => status switch
    {
        "Running" => "fas fa-fw fa-circle-check text-success",
        "Stopped" => "fas fa-fw fa-circle-stop text-danger",
        _ => "fas fa-fw fa-question-circle text-warning"
    };
}
