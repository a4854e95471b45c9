/*
 * Converts batches of API Management monitoring data into status resources held in Resources,
 * using one category id for each kind of item: service, API, logger, certificate and network
 * status. ProcessAsync walks the five lists in that order. Items flagged Delete are removed, and
 * all other items are evaluated into a Resource with a Success, Warning, Error or Unavailable
 * status and then upserted. A resource's identity is the triple of name, application path and
 * category id. Each Evaluate method and its matching HandleResourceDeletion overload build the
 * name and the application with the same formulas, so a later delete finds the entry that an
 * earlier message created.
 */
using Microsoft.Extensions.Logging;

using Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.ApiManagement.Monitoring.Processors;

public class ApiManagementMonitorDataProcessor(
    ICategoryTypeService categoryTypes,
    ILogger<ApiManagementMonitorDataProcessor> logger)
    : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// These fixed ids are stamped on every resource and form part of the identity key in
    /// AddOrUpdate and RemoveResource. Changing one means entries already stored under the old id
    /// are no longer matched for replacement or deletion.
    /// </summary>
    private const int ApiManagementCategoryId = 18;
    private const int ApiCategoryId = 19;
    private const int LoggerCategoryId = 20;
    private const int CertificateCategoryId = 21;
    private const int NetworkStatusCategoryId = 26;

    /// <summary>
    /// Starts false and is set to true only when a completion marker message arrives. Nothing
    /// resets it.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }
    public SourceType HandledType => SourceType.MonitoringApiManagement;
    public ResourceCollection Resources { get; } = [];

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            // A completion marker returns before its lists are read, so any items sent in the same
            // message are not processed.
            if (message.ApiManagementMonitoringType is { InitialCollectionComplete: true })
            {
                InitialProsessingComplete = true;
                return Task.CompletedTask;
            }

            var monitoringData = message.ApiManagementMonitoringType;
            // The pattern above also lets a null payload through, so it is caught here and the
            // message is dropped with a warning.
            if (monitoringData is null)
            {
                logger.LogWarning("Received message with null ApiManagementMonitoringType");
                return Task.CompletedTask;
            }

            // Within each list, items are applied in order, so if a delete and an update for the
            // same key arrive in one message, the later one decides the final state.
            foreach (var convertedServiceData in monitoringData.Services)
            {
                if (convertedServiceData.Delete)
                {
                    HandleResourceDeletion(convertedServiceData);
                    continue;
                }

                var resource = EvaluateService(convertedServiceData);
                AddOrUpdate(resource);
            }

            foreach (var convertedApiData in monitoringData.Apis)
            {
                if (convertedApiData.Delete)
                {
                    HandleResourceDeletion(convertedApiData);
                    continue;
                }

                var resource = EvaluateApi(convertedApiData);
                AddOrUpdate(resource);
            }

            foreach (var convertedLoggerData in monitoringData.Loggers)
            {
                if (convertedLoggerData.Delete)
                {
                    HandleResourceDeletion(convertedLoggerData);
                    continue;
                }

                var resource = EvaluateLogger(convertedLoggerData);
                AddOrUpdate(resource);
            }

            foreach (var convertedCertData in monitoringData.Certificates)
            {
                if (convertedCertData.Delete)
                {
                    HandleResourceDeletion(convertedCertData);
                    continue;
                }

                var resource = EvaluateCertificate(convertedCertData);
                AddOrUpdate(resource);
            }

            foreach (var convertedNetworkStatusData in monitoringData.NetworkStatuses)
            {
                if (convertedNetworkStatusData.Delete)
                {
                    HandleResourceDeletion(convertedNetworkStatusData);
                    continue;
                }

                var resource = EvaluateNetworkStatus(convertedNetworkStatusData);
                AddOrUpdate(resource);
            }
        }
        catch (Exception ex)
        {
            // An exception ends the batch. Changes already applied from this message stay in
            // Resources, the remaining items are skipped, and the exception is not passed to the
            // caller.
            logger.LogError(ex, "Error processing Azure API Management data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    private Resource EvaluateService(ApiManagementServiceData serviceData)
    {
        var catIdApim = ApiManagementCategoryId;
        var resource = new Resource
        {
            Name = serviceData.ServiceName,
            Description = $"API Management in {serviceData.ResourceGroup}",
            CategoryId = catIdApim,
            Application = $"{serviceData.SubscriptionDisplayName}/{serviceData.ResourceGroup}",
            ApplicationDescription = $"{serviceData.SubscriptionDisplayName}/{serviceData.ResourceGroup}",
            StatusCode = ResourceStatusCodeDto.Success,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Evaluate provisioning state
        if (!string.Equals(serviceData.ProvisioningState,
                "Succeeded",
                StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(serviceData.ProvisioningState,
                "Updating",
                StringComparison.OrdinalIgnoreCase))
        {
            // Any provisioning state other than Succeeded or Updating (compared ignoring case)
            // gives Warning, including null. For example, "Failed" puts "Failed" in the text, and
            // null leaves the state part of the text empty.
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = $"The API Management Service potentially has a bad provisioning state: {serviceData.ProvisioningState}";

            logger.LogDebug("API Management '{ServiceName}' has provisioning state '{State}'",
                serviceData.ServiceName,
                serviceData.ProvisioningState);
        }

        return resource;
    }

    private Resource EvaluateApi(ApiData apiData)
    {
        var catIdApi = ApiCategoryId;
        // The deletion overload for ApiData uses the same helper, so both paths produce identical
        // names.
        var resourceName = BuildApiResourceName(apiData.DisplayName, apiData.ApiName);
        var resource = new Resource
        {
            Name = resourceName,
            Description = $"API in {apiData.ServiceName}",
            CategoryId = catIdApi,
            Application = $"{apiData.SubscriptionDisplayName}/{apiData.ResourceGroup}/{apiData.ServiceName}",
            ApplicationDescription = string.Empty,
            StatusCode = ResourceStatusCodeDto.Success,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // IsCurrent
        if (apiData.IsCurrent is null)
        {
            // A null IsCurrent is read as the API being missing from Azure and gives Unavailable.
            // True leaves the default Success.
            resource.StatusCode = ResourceStatusCodeDto.Unavailable;
            resource.LogText =
                "Service API is no longer available in Azure. Contact your system administrator to fix the problem or remove this entry from the global remote configuration";

            logger.LogDebug("API '{ApiName}' in service '{ServiceName}' is not found in Azure", apiData.ApiName,
                apiData.ServiceName);
        }
        else if (apiData.IsCurrent == false)
        {
            // An explicit false means a non-current revision, which gives Warning rather than
            // Unavailable.
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = "API is not current";

            logger.LogDebug("API '{ApiName}' in service '{ServiceName}' is not current", apiData.ApiName,
                apiData.ServiceName);
        }

        return resource;
    }

    private static string BuildApiResourceName(string? displayName, string apiName)
    {
        // For example, display name "Orders" with API name "orders-api" gives "Orders
        // (orders-api)". A null or empty display name gives just "orders-api".
        return string.IsNullOrEmpty(displayName) ? apiName : $"{displayName} ({apiName})";
    }

    private Resource EvaluateLogger(LoggerData loggerData)
    {
        var catIdLogger = LoggerCategoryId;
        var resource = new Resource
        {
            Name = loggerData.LoggerName,
            Description = $"Logger in {loggerData.ServiceName}",
            CategoryId = catIdLogger,
            Application = $"{loggerData.SubscriptionDisplayName}/{loggerData.ResourceGroup}/{loggerData.ServiceName}",
            ApplicationDescription = string.Empty,
            StatusCode = ResourceStatusCodeDto.Success,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Evaluate ResourceId and EventHubName
        if (string.IsNullOrWhiteSpace(loggerData.ResourceId) ||
            loggerData.EventHubName is null || loggerData.EventHubResourceGroup is null)
        {
            // A ResourceId that is null, empty or whitespace, or a null Event Hub name or resource
            // group, gives Warning and returns at once. The existence and enabled flags are not
            // consulted in that case.
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText =
                "Configuration error: the Resource ID is missing or has an invalid configuration. Please contact the System Administrator to update this configuration";

            logger.LogDebug(
                "Logger '{LoggerName}' in service '{ServiceName}' has missing or invalid ResourceId",
                loggerData.LoggerName,
                loggerData.ServiceName);

            return resource;
        }

        // Existence is checked before the enabled flag, so a missing hub reports Error even when
        // the hub is also marked disabled. Both flags are compared with false, so a null flag
        // leaves Success.
        if (loggerData.EventHubExists == false)
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText =
                $"Target Event Hub: '{loggerData.EventHubName}' from Resource ID does not exist. Ensure the configuration is valid and the Resource Group: '{loggerData.EventHubResourceGroup}' with the target Event Hub entity is included in the Monitoring";

            logger.LogDebug(
                "Logger '{LoggerName}' in service '{ServiceName}' references non-existent Event Hub '{EventHubName}'",
                loggerData.LoggerName,
                loggerData.ServiceName,
                loggerData.EventHubName);
        }
        else if (loggerData.EventHubEnabled == false)
        {
            resource.StatusCode = ResourceStatusCodeDto.Warning;
            resource.LogText = $"Event Hub is Disabled: {loggerData.EventHubName} ";

            logger.LogDebug(
                "Logger '{LoggerName}' in service '{ServiceName}' references disabled Event Hub '{EventHubName}'",
                loggerData.LoggerName,
                loggerData.ServiceName,
                loggerData.EventHubName);
        }

        return resource;
    }

    private Resource EvaluateCertificate(ApiManagementCertificateData certData)
    {
        var catIdCertificate = CertificateCategoryId;
        // The certificate is named by the last path segment of its id. The deletion overload
        // applies the same extraction.
        var resourceName = ExtractNameFromId(certData.CertificateId);
        var resource = new Resource
        {
            Name = resourceName,
            Description = $"Certificate in {certData.ServiceName}",
            CategoryId = catIdCertificate,
            Application = $"{certData.SubscriptionDisplayName}/{certData.ResourceGroup}/{certData.ServiceName}",
            ApplicationDescription = string.Empty,
            StatusCode = ResourceStatusCodeDto.Success,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Evaluate expiry against configurable thresholds sourced from global remote configuration.
        // Warning threshold is a higher (warning) days value; error threshold is the lower (critical) days value.
        if (certData.ExpirationDate.HasValue)
        {
            // The current time is captured once, so all three comparisons below measure against
            // the same instant.
            var now = DateTimeOffset.UtcNow;

            // The checks run from tightest to loosest: already expired, then within
            // ErrorThresholdDays, then within WarningThresholdDays. The first match wins. For
            // example, with error set to 7 and warning to 30, an expiry 5 days away gives Error,
            // 10 days away gives Warning, and 40 days away stays Success.
            if (certData.ExpirationDate.Value < now)
            {
                resource.StatusCode = ResourceStatusCodeDto.Error;
                resource.LogText = "Certificate has expired";

                logger.LogWarning(
                    "APIM Certificate '{Name}' in service '{ServiceName}' has expired",
                    resourceName, certData.ServiceName);
            }
            else if (certData.ExpirationDate.Value < now.AddDays(certData.ErrorThresholdDays))
            {
                // The error window has already ruled out an expired date, so reaching this branch
                // means the expiry is between now and now plus ErrorThresholdDays.
                resource.StatusCode = ResourceStatusCodeDto.Error;
                resource.LogText =
                    $"Certificate is about to expire according to current error threshold: {certData.ErrorThresholdDays}";

                logger.LogWarning(
                    "APIM Certificate '{Name}' in service '{ServiceName}' expires within error threshold ({Threshold} days)",
                    resourceName, certData.ServiceName, certData.ErrorThresholdDays);
            }
            else if (certData.ExpirationDate.Value < now.AddDays(certData.WarningThresholdDays))
            {
                // This branch is reached only when the expiry lies beyond the error window but
                // inside the warning window. A certificate with no ExpirationDate skips all three
                // checks and stays Success.
                resource.StatusCode = ResourceStatusCodeDto.Warning;
                resource.LogText =
                    $"Certificate is about to expire according to current error threshold: {certData.WarningThresholdDays}";

                logger.LogDebug(
                    "APIM Certificate '{Name}' in service '{ServiceName}' expires within warning threshold ({Threshold} days)",
                    resourceName, certData.ServiceName, certData.WarningThresholdDays);
            }
        }

        return resource;
    }

    private Resource EvaluateNetworkStatus(NetworkStatusData networkStatusData)
    {
        var catIdNetworkStatus = NetworkStatusCategoryId;
        // The name has the form "name [type@location]", for example "backend [Sql@westeurope]".
        // Null parts render as empty, giving "backend [@]". HandleResourceDeletion for
        // NetworkStatusData builds the same string.
        var resourceName = $"{networkStatusData.Name} [{networkStatusData.ResourceType}@{networkStatusData.Location}]";
        var resource = new Resource
        {
            Name = resourceName,
            Description = $"Network Status in {networkStatusData.ServiceName}",
            CategoryId = catIdNetworkStatus,
            Application =
                $"{networkStatusData.SubscriptionDisplayName}/{networkStatusData.ResourceGroup}/{networkStatusData.ServiceName}",
            ApplicationDescription = string.Empty,
            StatusCode = ResourceStatusCodeDto.Success,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Evaluate status
        if (!string.Equals(networkStatusData.Status,
                "success",
                StringComparison.OrdinalIgnoreCase))
        {
            // Any status other than "success" (ignoring case), including null, gives Error and
            // returns before the staleness check.
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = $"The curent status is not operational. Status: {networkStatusData.Status} ";

            logger.LogDebug("Network status '{Name}' in service '{ServiceName}' is not operational. Status: '{Status}'",
                networkStatusData.Name, networkStatusData.ServiceName, networkStatusData.Status);

            return resource;
        }

        // Evaluate LastUpdated: warn if status data is stale (> 20 minutes)
        if (networkStatusData.LastUpdated.HasValue)
        {
            // An age over 20 minutes gives Warning, while exactly 20 minutes does not. A timestamp
            // in the future produces a negative age and no warning, and a missing LastUpdated
            // skips the check entirely.
            var age = DateTimeOffset.UtcNow - networkStatusData.LastUpdated.Value;
            if (age > TimeSpan.FromMinutes(20))
            {
                resource.StatusCode = ResourceStatusCodeDto.Warning;
                resource.LogText =
                    $"The service seems to have lost network connectivity to the resource inside the Virtual Network";

                logger.LogDebug(
                    "Network status '{Name}' in service '{ServiceName}' has stale data (last updated: {LastUpdated})",
                    networkStatusData.Name,
                    networkStatusData.ServiceName,
                    networkStatusData.LastUpdated);
            }
        }

        return resource;
    }

    private void HandleResourceDeletion(ApiManagementServiceData item)
    {
        // The service application has two segments (subscription/resource group), while the other
        // kinds add the service name as a third. Each deletion overload mirrors the format of its
        // Evaluate method so the key matches.
        RemoveResource(item.ServiceName, $"{item.SubscriptionDisplayName}/{item.ResourceGroup}",
            ApiManagementCategoryId);
    }

    private void HandleResourceDeletion(ApiData item)
    {
        RemoveResource(BuildApiResourceName(item.DisplayName, item.ApiName),
            $"{item.SubscriptionDisplayName}/{item.ResourceGroup}/{item.ServiceName}", ApiCategoryId);
    }

    private void HandleResourceDeletion(LoggerData item)
    {
        RemoveResource(item.LoggerName, $"{item.SubscriptionDisplayName}/{item.ResourceGroup}/{item.ServiceName}",
            LoggerCategoryId);
    }

    private void HandleResourceDeletion(ApiManagementCertificateData item)
    {
        RemoveResource(ExtractNameFromId(item.CertificateId),
            $"{item.SubscriptionDisplayName}/{item.ResourceGroup}/{item.ServiceName}",
            CertificateCategoryId);
    }

    private void HandleResourceDeletion(NetworkStatusData item)
    {
        RemoveResource($"{item.Name} [{item.ResourceType}@{item.Location}]",
            $"{item.SubscriptionDisplayName}/{item.ResourceGroup}/{item.ServiceName}",
            NetworkStatusCategoryId);
    }

    private static string ExtractNameFromId(string? id)
    {
        if (string.IsNullOrEmpty(id))
        {
            // Null or empty input is returned as given.
            return id!;
        }

        var lastSlash = id.LastIndexOf('/');
        // For example, "services/apim1/certificates/mycert" gives "mycert". An id with no slash,
        // or one ending in a slash such as "a/b/", is returned whole.
        return lastSlash >= 0 && lastSlash < id.Length - 1 ? id[(lastSlash + 1)..] : id;
    }

    private void RemoveResource(string name, string application, int categoryId)
    {
        // All three fields must match, so a delete for one kind never removes an entry of another
        // kind that shares its name and application.
        var removed = Resources.RemoveAll(r =>
            r.Name == name && r.Application == application && r.CategoryId == categoryId);
        if (removed == 0)
        {
            // A zero count is only logged, for example when the item was never added or was
            // already removed, so repeated deletes are harmless.
            logger.LogWarning(
                "Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion",
                name, application, categoryId);
        }
        else
        {
            logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name,
                categoryId);
        }
    }

    /// <summary>
    /// Replacement matches on name, application and category, as deletion does, so two resource kinds
    /// with the same name and application keep separate entries.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application &&
            r.CategoryId == resource.CategoryId);
    }
}
