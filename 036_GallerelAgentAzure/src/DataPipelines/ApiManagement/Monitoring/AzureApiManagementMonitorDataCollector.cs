/*
 * Each cycle walks the enabled subscriptions that have API Management configured and, through
 * Collect, fills one shared ApiManagementMonitoringUnionType with services, APIs, loggers,
 * certificates and network statuses. A subscription that throws is logged, makes the cycle return
 * false and leaves whatever it had already added in the message. Each list is then passed through
 * its MissingResources tracker and what the tracker returns is appended, after which the whole
 * message is written. The first cycle also writes a separate message carrying only
 * InitialCollectionComplete. Reload swaps the monitoring settings without resetting the trackers.
 */
using System.Globalization;
using System.Threading.Channels;

using Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;

namespace Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring;

/// <summary>
/// Reads the subscription's API Management services in monitored resource groups from Azure
/// Resource Manager, with their APIs, Event Hub loggers (checked against the Event Hubs namespaces
/// of the monitored resource groups), certificates and network status. One message a cycle; what is
/// gone for three cycles is sent as deleted.
/// </summary>
public class AzureApiManagementMonitorDataCollector(
    ILogger<AzureApiManagementMonitorDataCollector> logger,
    IOptions<AgentSettingsModel> options,
    IAzureApiConnectionFactory connectionFactory) : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Replaced by Reload; read every cycle for the subscriptions and for the update interval sent
    /// with each message.
    /// </summary>
    private Settings.Monitoring _monitoring = options.Value.Monitoring;
    /// <summary>
    /// Set only after the marker message is written, so the marker goes out once per collector
    /// instance, even if that first cycle had failures.
    /// </summary>
    private bool _initialCollectionComplete;
    /// <summary>
    /// The first lambda builds the key that identifies a resource across cycles, for example
    /// "Prod/rg1/apim1" for a service; the second sets Delete on an item.
    /// </summary>
    private readonly MissingResources<ApiManagementServiceData> _services = new(s => $"{s.SubscriptionDisplayName}/{s.ResourceGroup}/{s.ServiceName}", s => s.Delete = true);
    private readonly MissingResources<ApiData> _apis = new(a => $"{a.SubscriptionDisplayName}/{a.ResourceGroup}/{a.ServiceName}/{a.ApiName}", a => a.Delete = true);
    private readonly MissingResources<LoggerData> _loggers = new(l => $"{l.SubscriptionDisplayName}/{l.ResourceGroup}/{l.ServiceName}/{l.LoggerName}", l => l.Delete = true);
    private readonly MissingResources<ApiManagementCertificateData> _certificates = new(c => $"{c.SubscriptionDisplayName}/{c.ResourceGroup}/{c.ServiceName}/{c.CertificateId}", c => c.Delete = true);
    private readonly MissingResources<NetworkStatusData> _networkStatuses = new(n => $"{n.SubscriptionDisplayName}/{n.ResourceGroup}/{n.ServiceName}/{n.Location}/{n.Name}", n => n.Delete = true);

    /// <summary>
    /// Returns false when any subscription failed, but the message is written either way.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var data = new ApiManagementMonitoringUnionType();
        var collected = true;
        // The property pattern also leaves out subscriptions whose APIManagements is null.
        foreach (var subscription in _monitoring.Subscriptions.Where(s => s.Enabled && s.APIManagements is { Enabled: true }))
        {
            try
            {
                // Collect adds straight into data, so nothing is rolled back when it throws
                // partway.
                Collect(subscription, data);
            }
            catch (Exception ex)
            {
                collected = false;
                logger.LogError(ex, "Error collecting API Management services of subscription '{Subscription}'", subscription.DisplayName);
            }
        }

        // ToList hands Update a snapshot, so items appended here never feed back into its own
        // input.
        data.Services.AddRange(_services.Update(data.Services.ToList()));
        data.Apis.AddRange(_apis.Update(data.Apis.ToList()));
        data.Loggers.AddRange(_loggers.Update(data.Loggers.ToList()));
        data.Certificates.AddRange(_certificates.Update(data.Certificates.ToList()));
        data.NetworkStatuses.AddRange(_networkStatuses.Update(data.NetworkStatuses.ToList()));
        // Written even when no subscription is enabled, with empty lists plus whatever the
        // trackers returned.
        await WriteAsync(writer, data, stoppingToken);
        if (!_initialCollectionComplete)
        {
            await WriteAsync(writer, new ApiManagementMonitoringUnionType { InitialCollectionComplete = true }, stoppingToken);
            _initialCollectionComplete = true;
        }

        return collected;
    }

    private void Collect(SubscriptionSettings subscription, ApiManagementMonitoringUnionType data)
    {
        var configuration = subscription.APIManagements;
        // A new connection and manager are made for each subscription on each cycle.
        var connection = connectionFactory.CreateForSubscription(subscription);
        var manager = new ApiManagementServicesManager(connection, subscription.SubscriptionId);
        // Disabled and blank exclude filters are dropped before the rest are passed to the service
        // query.
        var filters = configuration.ExcludeFilters.Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter)).Select(f => f.Filter).ToList();
        // Filled at most once per Collect call, and only when a service has an Event Hub logger.
        List<EventHubCrossReference>? eventHubs = null;
        foreach (var service in manager.GetApiManagementServices(filters) ?? [])
        {
            var resourceGroup = service.ResourceGroupName;
            // Services outside the subscription's enabled resource groups are skipped before any
            // per-service call is made.
            if (!subscription.IsResourceGroupEnabled(resourceGroup))
            {
                continue;
            }

            var apis = manager.GetApis(resourceGroup, service.Name) ?? [];
            // When certificate monitoring is off no certificate call is made, so CertificateCount
            // is 0 and no certificate data is added.
            var certificates = configuration.Certificates.Enabled ? manager.GetCertificatesByServiceName(resourceGroup, service.Name) ?? [] : [];
            // SkuCapacity parses the capacity text, "2" giving 2 and anything unparsable giving
            // null; a creation time without an offset is read as UTC.
            data.Services.Add(new ApiManagementServiceData
            {
                ServiceName = service.Name,
                ResourceGroup = resourceGroup,
                SubscriptionId = subscription.SubscriptionId,
                SubscriptionDisplayName = subscription.DisplayName,
                ResourceId = service.Id,
                Location = service.Location,
                ProvisioningState = service.Properties?.ProvisioningState,
                State = service.Properties?.TargetProvisioningState,
                SkuTier = service.SKU?.Name,
                SkuCapacity = int.TryParse(service.SKU?.Capacity, out var capacity) ? capacity : null,
                GatewayUrl = service.Properties?.GatewayUrl,
                PortalUrl = service.Properties?.PortalUrl,
                ManagementApiUrl = service.Properties?.ManagementApiUrl,
                VirtualNetworkType = service.Properties?.VirtualNetworkType,
                ApiCount = apis.Count,
                ProductCount = manager.GetProductCount(resourceGroup, service.Name),
                SubscriptionCount = manager.GetAPIManagementserviceSubscriptions(resourceGroup, service.Name)?.Count ?? 0,
                UserCount = manager.GetUserCount(resourceGroup, service.Name),
                NamedValueCount = manager.GetNamedValueCount(resourceGroup, service.Name),
                BackendCount = manager.GetBackendCount(resourceGroup, service.Name),
                CertificateCount = certificates.Count,
                CreatedAtUtc = DateTimeOffset.TryParse(service.Properties?.CreatedAtUtc, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var created) ? created : null
            });

            // OperationCount makes one more management call per API.
            data.Apis.AddRange(apis.Select(api => new ApiData
            {
                ApiName = api.Name,
                DisplayName = api.Properties?.DisplayName,
                ServiceName = service.Name,
                ResourceGroup = resourceGroup,
                SubscriptionDisplayName = subscription.DisplayName,
                Path = api.Properties?.Path,
                ApiRevision = api.Properties?.ApiRevision,
                ApiVersion = api.Properties?.ApiVersion,
                IsVersioned = !string.IsNullOrEmpty(api.Properties?.ApiVersionSetId),
                SubscriptionRequired = api.Properties?.SubscriptionRequired,
                Protocols = api.Properties?.Protocols ?? [],
                ServiceUrl = api.Properties?.ServiceUrl,
                OperationCount = manager.GetOperations(resourceGroup, service.Name, api.Name)?.Count ?? 0,
                IsCurrent = api.Properties?.IsCurrent
            }));

            // Only loggers of type azureEventHub, in any letter case, are checked against Event
            // Hubs.
            foreach (var serviceLogger in (manager.GetApiManagementServiceLoggers(resourceGroup, service.Name) ?? [])
                .Where(l => string.Equals(l.Properties?.LoggerType, "azureEventHub", StringComparison.OrdinalIgnoreCase)))
            {
                // The logger's resource ID names the Event Hubs namespace it writes to.
                var parts = (serviceLogger.Properties?.ResourceId ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);
                // For
                // "/subscriptions/s1/resourceGroups/rg2/providers/Microsoft.EventHub/namespaces/ns1"
                // the split drops the empty leading part, giving ns1 as the name and rg2 as the
                // resource group.
                var eventHubName = After(parts, "namespaces");
                var eventHubResourceGroup = After(parts, "resourceGroups");
                // The ??= assignment lists the namespaces only on the first Event Hub logger of
                // the subscription and reuses the list after that.
                eventHubs ??= EventHubNamespaces(connection, subscription);
                // Both the namespace name and its resource group must match, ignoring case.
                var target = eventHubs.FirstOrDefault(e => string.Equals(e.Name, eventHubName, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(e.ResourceGroup, eventHubResourceGroup, StringComparison.OrdinalIgnoreCase));
                // A logger whose namespace is found but whose status is not Active is reported as
                // existing but not enabled.
                data.Loggers.Add(new LoggerData
                {
                    LoggerName = serviceLogger.Name,
                    ServiceName = service.Name,
                    ResourceGroup = resourceGroup,
                    SubscriptionId = subscription.SubscriptionId,
                    SubscriptionDisplayName = subscription.DisplayName,
                    ResourceId = serviceLogger.Properties?.ResourceId,
                    EventHubName = eventHubName,
                    EventHubResourceGroup = eventHubResourceGroup,
                    EventHubExists = target != null,
                    EventHubEnabled = target != null && string.Equals(target.Status, "Active", StringComparison.OrdinalIgnoreCase)
                });
            }

            // The expiration time is marked as UTC without conversion; it is null when the
            // certificate has no properties.
            data.Certificates.AddRange(certificates.Select(certificate => new ApiManagementCertificateData
            {
                CertificateId = certificate.Id,
                ServiceName = service.Name,
                ResourceGroup = resourceGroup,
                SubscriptionDisplayName = subscription.DisplayName,
                ExpirationDate = certificate.Properties is { } properties ? new DateTimeOffset(DateTime.SpecifyKind(properties.ExpirationDate, DateTimeKind.Utc)) : null,
                WarningThresholdDays = configuration.Certificates.WarningLimit,
                ErrorThresholdDays = configuration.Certificates.ErrorLimit
            }));

            // Flattened so that each connectivity status of each location becomes its own entry,
            // keyed by location and name.
            data.NetworkStatuses.AddRange((manager.GetApiManagementServiceNetworkStatus(resourceGroup, service.Name) ?? [])
                .SelectMany(location => (location.NetworkStatus?.ConnectivityStatus ?? []).Select(status => new NetworkStatusData
                {
                    Name = status.Name,
                    ServiceName = service.Name,
                    ResourceGroup = resourceGroup,
                    SubscriptionDisplayName = subscription.DisplayName,
                    ResourceType = status.ResourceType,
                    Location = location.Location,
                    Status = status.Status,
                    LastUpdated = DateTimeOffset.TryParse(status.LastUpdated, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var updated) ? updated : null
                })));
        }
    }

    /// <summary>The Event Hubs namespaces of the monitored resource groups.</summary>
    private static List<EventHubCrossReference> EventHubNamespaces(IAzureApiConnection connection, SubscriptionSettings subscription) =>
        MonitoredResourceGroups.Get(connection, subscription)
            .SelectMany(resourceGroup => (new EventHubManager(connection, subscription.SubscriptionId, resourceGroup).GetEventHubNamespaces() ?? [])
                .Select(eventHubNamespace => new EventHubCrossReference { Name = eventHubNamespace.Name, ResourceGroup = resourceGroup, Status = eventHubNamespace.Properties?.Status ?? string.Empty }))
            .ToList();

    /// <summary>
    /// Returns the part right after the first segment matching, ignoring case, or null when the
    /// segment is absent or is the last part.
    /// </summary>
    private static string? After(string[] parts, string segment)
    {
        var index = Array.FindIndex(parts, part => string.Equals(part, segment, StringComparison.OrdinalIgnoreCase));
        return index >= 0 && index + 1 < parts.Length ? parts[index + 1] : null;
    }

    /// <summary>
    /// Every message carries the current interval, so a reload shows up in the next message.
    /// </summary>
    private ValueTask WriteAsync(ChannelWriter<MonitorUnionType> writer, ApiManagementMonitoringUnionType data, CancellationToken stoppingToken) =>
        writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringApiManagement,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_monitoring.IntervalInSeconds),
            ApiManagementMonitoringType = data
        }, stoppingToken);

    /// <summary>
    /// Only the settings change; the trackers and the initial-collection flag keep their state.
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken) => _monitoring = settings.Monitoring;

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Every cycle reads all services again; there is no per-configuration time to reset.
    }
}
