/*
 * Turns Azure API Management data into view-model objects for the agent's service, API,
 * certificate and logger screens, and carries out the matching actions. The actions save per-API
 * entries and certificate thresholds into the agent settings, create and delete APIM loggers, and
 * invoke an API through its gateway. Almost every method follows the same path: resolve a
 * SubscriptionSettings (by id, or by splitting the application name), create a connection from the
 * factory, then build a new ApiManagementServicesManager for that one call. View-model builders
 * wrap each Azure fetch in its own try/catch and log a warning, so a failed fetch leaves that part
 * at its default instead of failing the page. Actions report problems through
 * ApiManagementTestResult rather than throwing. The only state the methods share is the settings
 * object that the options monitor exposes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Flurl;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.ApiManagement;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.ApiManagement;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Requests;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ApiManagementServices;

using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service for Azure API Management specific monitor operations.
/// </summary>
public class ApiManagementActionService : IApiManagementActionService
{
    private readonly ILogger<ApiManagementActionService> _logger;
    /// <summary>
    /// Turns a SubscriptionSettings into a connection. Every method that talks to Azure calls
    /// CreateForSubscription again and wraps the result in a new manager, so no connection is kept
    /// between calls.
    /// </summary>
    private readonly IAzureApiConnectionFactory _connectionFactory;
    /// <summary>
    /// Read through CurrentValue or handed to AgentHelper on each call, so every request sees the
    /// configuration as it is at that moment, not a copy taken in the constructor.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    /// <summary>
    /// Resolves the subscription label shown in view models from the configured display name and
    /// subscription id.
    /// </summary>
    private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
    /// <summary>
    /// Builds the portal links placed in view models. A null return is replaced with an empty
    /// string everywhere it is used.
    /// </summary>
    private readonly IAzurePortalLinkService _portalLinkService;
    /// <summary>
    /// Writes the whole settings object back after SaveApiAsync, DeleteApiAsync or
    /// SaveCertificateThresholdsAsync has changed a subscription's APIManagements section.
    /// </summary>
    private readonly ISaveProtectedSettingsService _saveProtectedSettingsService;

    public ApiManagementActionService(
        ILogger<ApiManagementActionService> logger,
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
    /// Checks the inputs in a fixed order (API name, service, subscription, resource group), and
    /// the first missing one decides the failure message. Every path returns an already completed
    /// task holding a failed ApiManagementTestResult, so callers never see an exception from it. A
    /// null apiName or serviceName passes through IsNullOrWhiteSpace, which is why the failure
    /// results replace null with an empty string before storing it.
    /// </summary>
    public Task<ApiManagementTestResult> TestApiAsync(
        string apiName,
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        string? operationId = null,
        string httpMethod = "GET",
        string? requestBody = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Testing API '{ApiName}' in API Management service '{ServiceName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            apiName,
            serviceName,
            subscriptionId,
            resourceGroupName);

        // Validation: Validate required parameters
        if (string.IsNullOrWhiteSpace(apiName))
        {
            return Task.FromResult(ApiManagementTestResult.Failed(
                apiName ?? string.Empty,
                serviceName ?? string.Empty,
                "API name is required",
                "The apiName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(serviceName))
        {
            return Task.FromResult(ApiManagementTestResult.Failed(
                apiName,
                serviceName ?? string.Empty,
                "Service name is required",
                "The serviceName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(ApiManagementTestResult.Failed(
                apiName,
                serviceName,
                "Subscription ID is required",
                "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(ApiManagementTestResult.Failed(
                apiName,
                serviceName,
                "Resource group name is required",
                "The resourceGroupName parameter cannot be null or empty."));
        }

        // Default HTTP method to GET if not specified
        if (string.IsNullOrWhiteSpace(httpMethod))
        {
            httpMethod = "GET";
        }

        _logger.LogWarning(
            "Test API operation not yet implemented - awaiting Gallerel.Libraries.Azure integration");

        return Task.FromResult(ApiManagementTestResult.Failed(
            apiName,
            serviceName,
            "Test API operation for '" + apiName + "' is not yet implemented",
            "This feature requires Gallerel.Libraries.Azure integration. See prd.md section 7."));
    }

    /// <summary>
    /// Validates service, subscription and resource group in that order and returns a completed
    /// failed result for the first blank one. It never throws, and none of its paths call Azure.
    /// </summary>
    public Task<ApiManagementNetworkStatusResult> GetNetworkStatusAsync(
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Getting network status for API Management service '{ServiceName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            serviceName,
            subscriptionId,
            resourceGroupName);

        // Validation: Validate required parameters
        if (string.IsNullOrWhiteSpace(serviceName))
        {
            return Task.FromResult(ApiManagementNetworkStatusResult.Failed(
                serviceName ?? string.Empty,
                "Service name is required",
                "The serviceName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(ApiManagementNetworkStatusResult.Failed(
                serviceName,
                "Subscription ID is required",
                "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(ApiManagementNetworkStatusResult.Failed(
                serviceName,
                "Resource group name is required",
                "The resourceGroupName parameter cannot be null or empty."));
        }

        _logger.LogWarning(
            "Get network status operation not yet implemented - awaiting Gallerel.Libraries.Azure integration");

        return Task.FromResult(ApiManagementNetworkStatusResult.Failed(
            serviceName,
            "Get network status operation for '" + serviceName + "' is not yet implemented",
            "This feature requires Gallerel.Libraries.Azure integration. See prd.md section 7."));
    }

    /// <summary>
    /// Creates or updates an APIM logger from a JSON payload. It resolves the subscription, parses
    /// and checks the payload, builds a LoggerContract and sends it through the manager. Each check
    /// returns a failed result instead of throwing. Any other exception, including one from Azure,
    /// is logged and turned into a "Failed to save logger configuration" result by the outer catch.
    /// </summary>
    public async Task<ApiManagementTestResult> SaveLoggerConfigAsync(
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        string? data = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Saving logger config for APIM service '{ServiceName}'",
            serviceName);

        try
        {
            var settings = _settings.CurrentValue;
            // Looks the subscription up by id in the configured settings. An unknown id stops the
            // save before the payload is even inspected.
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);

            if (subscription == null)
            {
                return ApiManagementTestResult.Failed(string.Empty, serviceName ?? string.Empty, "Configuration not found", $"Could not find subscription '{subscriptionId}' in settings.");
            }

            if (string.IsNullOrWhiteSpace(data))
            {
                return ApiManagementTestResult.Failed(string.Empty, serviceName ?? string.Empty, "No data provided", "The logger configuration data is required.");
            }

            string? loggerName;
            string loggerType;
            string? resourceId;
            string? credentialName;
            string? connectionString;
            string? description;
            bool isBuffered;

            try
            {
                // The payload is expected to look like {"Name":...,
                // "Properties":{"LoggerType","ResourceId","Description","IsBuffered","Credentials":{"name","connectionString"}}}.
                // TryGetProperty matches names by exact case, so "name" at the root or
                // "Loggertype" would be treated as missing.
                using var doc = System.Text.Json.JsonDocument.Parse(data);
                var root = doc.RootElement;

                loggerName = root.TryGetProperty("Name", out var nameEl)
                    ? nameEl.GetString() ?? string.Empty
                    : string.Empty;

                var props = root.TryGetProperty("Properties", out var propsEl)
                    ? propsEl
                    : (System.Text.Json.JsonElement?)null;

                // A missing LoggerType, a JSON null, or a non-object Properties all fall back to
                // "azureEventHub". If LoggerType holds a number, GetString throws
                // InvalidOperationException instead. That exception is not a JsonException, so it
                // reaches the outer catch.
                loggerType = props?.ValueKind == System.Text.Json.JsonValueKind.Object && props.Value.TryGetProperty("LoggerType", out var lt)
                    ? lt.GetString() ?? "azureEventHub"
                    : "azureEventHub";

                resourceId = props?.ValueKind == System.Text.Json.JsonValueKind.Object && props.Value.TryGetProperty("ResourceId", out var rid)
                    ? rid.GetString()
                    : null;

                description = props?.ValueKind == System.Text.Json.JsonValueKind.Object && props.Value.TryGetProperty("Description", out var desc)
                    ? desc.GetString()
                    : null;

                // Only the JSON literal true gives a buffered logger. The string "true", the
                // number 1, or a missing property all give false.
                isBuffered = props?.ValueKind == System.Text.Json.JsonValueKind.Object && props.Value.TryGetProperty("IsBuffered", out var isBufferedEl) &&
                             isBufferedEl.ValueKind == System.Text.Json.JsonValueKind.True;

                var credentials = props?.ValueKind == System.Text.Json.JsonValueKind.Object && props.Value.TryGetProperty("Credentials", out var credsEl)
                    ? credsEl
                    : (System.Text.Json.JsonElement?)null;

                // The credential keys are lowercase, unlike the Pascal-case keys above. They are
                // the same keys the details and edit view models later read back from the logger's
                // Credentials dictionary.
                credentialName = credentials?.ValueKind == System.Text.Json.JsonValueKind.Object && credentials.Value.TryGetProperty("name", out var cn)
                    ? cn.GetString()
                    : null;

                connectionString = credentials?.ValueKind == System.Text.Json.JsonValueKind.Object && credentials.Value.TryGetProperty("connectionString", out var cs)
                    ? cs.GetString()
                    : null;
            }
            catch (System.Text.Json.JsonException ex)
            {
                // Only malformed JSON lands here and yields "Invalid data format". A root that is
                // valid JSON but not an object makes TryGetProperty throw
                // InvalidOperationException, which the outer catch reports instead.
                return ApiManagementTestResult.Failed(string.Empty, serviceName ?? string.Empty, "Invalid data format", $"Failed to parse logger configuration JSON: {ex.Message}");
            }

            // Checked after parsing because the name comes from the payload. A missing "Name", a
            // JSON null or whitespace all end here before any Azure call.
            if (string.IsNullOrWhiteSpace(loggerName))
            {
                return ApiManagementTestResult.Failed(string.Empty, serviceName ?? string.Empty, "Logger name is required", "The logger name cannot be empty.");
            }

            // Handle Connection String and Event Hub Name
            if (!string.IsNullOrWhiteSpace(connectionString))
            {
                // Check if connection string is actually a secret placeholder
                if (connectionString.StartsWith("Logger-Credentials", StringComparison.OrdinalIgnoreCase))
                {
                    // A value starting with "Logger-Credentials" (ignoring case) is sent as a
                    // reference rather than a literal string, in the double-brace form API
                    // Management uses for named values. For example, "Logger-Credentials-1"
                    // becomes "{{Logger-Credentials-1}}". Such a value skips the EntityPath check
                    // below.
                    connectionString = "{{" + connectionString + "}}";
                }
                else if (!connectionString.Contains("EntityPath=", StringComparison.OrdinalIgnoreCase) && 
                         string.IsNullOrWhiteSpace(credentialName))
                {
                    // A literal connection string must name the Event Hub itself through
                    // "EntityPath=", or the hub name must come in Credentials.name. With neither,
                    // the save is refused before any call to Azure.
                    return ApiManagementTestResult.Failed(string.Empty, serviceName ?? string.Empty, "Invalid connection string", "The connection string must either contain 'EntityPath=' or the Event Hub name must be provided in the credential name field.");
                }
            }
            else
            {
                // The connection string is mandatory whether it is a literal or a named-value
                // reference.
                return ApiManagementTestResult.Failed(string.Empty, serviceName ?? string.Empty, "Connection string is required", "The Event Hub connection string cannot be empty.");
            }

            if (string.IsNullOrWhiteSpace(resourceId))
            {
                // Validated last, after the connection string, so a payload missing both reports
                // the connection string problem first.
                return ApiManagementTestResult.Failed(string.Empty, serviceName ?? string.Empty, "Resource ID is required", "You must provide a valid Resource ID. Format: '/subscriptions/{subscription-id}/resourceGroups/{resource-group}/providers/Microsoft.EventHub/namespaces/{namespace}/eventhubs/{eventhub-name}'");
            }

            // The manager is bound to the id the caller passed, not to the id stored on the found
            // subscription. The two match only as far as GetSubscriptionById matched them.
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new ApiManagementServicesManager(connection, subscriptionId);

            // A null description becomes an empty string. Credentials starts empty and is filled
            // below, so the dictionary sent to Azure holds only the keys that were actually
            // supplied.
            var contract = new LoggerContract
            {
                Properties = new LoggerContractProperties
                {
                    LoggerType = loggerType,
                    Description = description ?? string.Empty,
                    IsBuffered = isBuffered,
                    ResourceId = resourceId,
                    Credentials = new Dictionary<string, string?>()
                }
            };

            // The "name" credential is added only when present, so a connection string containing
            // EntityPath can be saved without a separate hub name.
            if (!string.IsNullOrWhiteSpace(credentialName))
            {
                contract.Properties.Credentials["name"] = credentialName;
            }

            // We already ensured connectionString is not null or empty above
            contract.Properties.Credentials["connectionString"] = connectionString;

            // The logger name from the payload is the resource name in Azure, so saving again with
            // the same name updates that logger instead of creating a second one. Success is
            // reported whenever this call returns without throwing.
            manager.CreateOrUpdateApiManagementServiceLogger(resourceGroupName, serviceName, loggerName, contract);

            return ApiManagementTestResult.Succeeded(loggerName, serviceName ?? string.Empty, "Logger configuration saved successfully.");
        }
        catch (Exception ex)
        {
            // Any exception from settings lookup, contract building or the Azure call ends here.
            // It is logged with the service name, and its message becomes the failure detail.
            _logger.LogError(ex, "Error saving logger config for APIM service '{ServiceName}'", serviceName);
            return ApiManagementTestResult.Failed(string.Empty, serviceName ?? string.Empty, "Failed to save logger configuration", ex.Message);
        }
    }

    /// <summary>
    /// Updates the certificate warning and error limits and the description stored in the agent
    /// settings, then saves the settings. serviceName and resourceGroupName only appear in the log
    /// and in the result. They play no part in where the values are stored.
    /// </summary>
    public async Task<ApiManagementTestResult> SaveCertificateThresholdsAsync(
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        int? warningLimit = null,
        int? errorLimit = null,
        string? description = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Saving certificate thresholds for APIM service '{ServiceName}'",
            serviceName);

        try
        {
            // The settings snapshot is read before the subscription is looked up, and that same
            // snapshot is what gets saved at the end. Changes made to the subscription object are
            // only persisted if that object belongs to this snapshot.
            var settings = _settings.CurrentValue;
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);

            if (subscription == null)
            {
                return ApiManagementTestResult.Failed(string.Empty, serviceName ?? string.Empty, "Configuration not found", $"Could not find subscription '{subscriptionId}' in settings.");
            }

            // Note: Since ApiManagementCertificateConfig isn't per service like in Monitor.Core, we just store them on the subscription level.
            // As per spec, it uses the global configuration object subscription.APIManagements.Certificates
            subscription.APIManagements ??= new Gallerel.Agent.Azure.Settings.ApiManagement.APIManagementServiceConfiguration();
            // Both levels are created on demand, so the first save for a subscription with no
            // APIManagements section still has somewhere to write.
            subscription.APIManagements.Certificates ??= new Gallerel.Agent.Azure.Settings.ApiManagement.ApiManagementCertificateConfig();

            // Each value is written only when supplied. Calling with warningLimit 30 and the rest
            // null changes the warning limit and keeps the stored error limit and description. An
            // empty description is not null, so it does overwrite the stored one.
            if (warningLimit.HasValue)
            {
                subscription.APIManagements.Certificates.WarningLimit = warningLimit.Value;
            }

            if (errorLimit.HasValue)
            {
                subscription.APIManagements.Certificates.ErrorLimit = errorLimit.Value;
            }

            if (description != null)
            {
                subscription.APIManagements.Certificates.Description = description;
            }

            // Settings are saved only after all changes are applied. If the save throws, the outer
            // catch turns it into a failed result, even though the in-memory values have already
            // changed.
            await _saveProtectedSettingsService.SaveAsync(settings);

            return ApiManagementTestResult.Succeeded(string.Empty, serviceName ?? string.Empty, "Certificate thresholds saved successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving certificate thresholds for APIM service '{ServiceName}'", serviceName);
            return ApiManagementTestResult.Failed(string.Empty, serviceName ?? string.Empty, "Failed to save certificate thresholds", ex.Message);
        }
    }

    /// <summary>
    /// Makes sure the settings list an entry for this API under this service, adding the service
    /// and the API entry if they are missing, then saves. Calling it again for an API that is
    /// already listed changes nothing but still saves. The presence of this entry is what
    /// HasSpecificSettings and IsNewApi in the view models check.
    /// </summary>
    public async Task<ApiManagementTestResult> SaveApiAsync(
        string apiName,
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Saving API config for '{ApiName}' in APIM service '{ServiceName}'",
            apiName,
            serviceName);

        try
        {
            var settings = _settings.CurrentValue;
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);

            if (subscription == null)
            {
                return ApiManagementTestResult.Failed(apiName ?? string.Empty, serviceName ?? string.Empty, "Configuration not found", $"Could not find subscription '{subscriptionId}' in settings.");
            }

            subscription.APIManagements ??= new Gallerel.Agent.Azure.Settings.ApiManagement.APIManagementServiceConfiguration();

            // Service names are matched ignoring case, so "MyApim" and "myapim" resolve to the
            // same configured service.
            var service = subscription.APIManagements.Services.FirstOrDefault(s => 
                string.Equals(s.Name, serviceName, StringComparison.OrdinalIgnoreCase));

            if (service == null)
            {
                // A new service entry keeps serviceName exactly as passed. Later lookups ignore
                // case, so the casing only affects what is stored.
                service = new Gallerel.Agent.Azure.Settings.ApiManagement.ApiManagementService { Name = serviceName };
                subscription.APIManagements.Services.Add(service);
            }

            // API entries are also matched ignoring case, which stops a second entry being added
            // for the same API in different casing.
            var specificConfig = service.SpecificConfigurations.FirstOrDefault(c => 
                string.Equals(c.Name, apiName, StringComparison.OrdinalIgnoreCase));

            if (specificConfig == null)
            {
                specificConfig = new Gallerel.Agent.Azure.Settings.ApiManagement.ApiManagementSpecificApi { Name = apiName };
                service.SpecificConfigurations.Add(specificConfig);
            }

            // The save runs even when both entries already existed, so the settings are rewritten
            // on every successful call.
            await _saveProtectedSettingsService.SaveAsync(settings);

            return ApiManagementTestResult.Succeeded(apiName ?? string.Empty, serviceName ?? string.Empty, "API configuration saved successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving API config for '{ApiName}' in '{ServiceName}'", apiName, serviceName);
            return ApiManagementTestResult.Failed(apiName ?? string.Empty, serviceName ?? string.Empty, "Failed to save API configuration", ex.Message);
        }
    }

    /// <summary>
    /// Removes the API's entry from the service in the settings and saves. Unlike SaveApiAsync, it
    /// creates nothing: a missing subscription, service or API entry is reported as a failure.
    /// </summary>
    public async Task<ApiManagementTestResult> DeleteApiAsync(
        string apiName,
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Deleting API '{ApiName}' from APIM service '{ServiceName}'",
            apiName,
            serviceName);

        try
        {
            var settings = _settings.CurrentValue;
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);

            // The null-conditional chain turns a missing subscription, APIManagements section or
            // Services list into a null service. All of these cases then share one "Configuration
            // not found" result.
            var service = subscription?.APIManagements?.Services?.FirstOrDefault(s => 
                string.Equals(s.Name, serviceName, StringComparison.OrdinalIgnoreCase));

            if (subscription == null || service == null)
            {
                return ApiManagementTestResult.Failed(apiName ?? string.Empty, serviceName ?? string.Empty, "Configuration not found", $"Could not find subscription '{subscriptionId}' or APIM service '{serviceName}' in settings.");
            }

            var specificConfig = service.SpecificConfigurations.FirstOrDefault(c =>
                string.Equals(c.Name, apiName, StringComparison.OrdinalIgnoreCase));

            // Deleting an API that has no entry fails instead of succeeding quietly, so a second
            // delete of the same API returns a failure.
            if (specificConfig == null)
            {
                return ApiManagementTestResult.Failed(apiName ?? string.Empty, serviceName ?? string.Empty, "API configuration not found", $"API '{apiName}' does not have specific configuration in service '{serviceName}'.");
            }

            // Only the first case-insensitive match is removed. Any further entry with the same
            // name in different casing would stay.
            service.SpecificConfigurations.Remove(specificConfig);

            await _saveProtectedSettingsService.SaveAsync(settings);

            return ApiManagementTestResult.Succeeded(apiName ?? string.Empty, serviceName ?? string.Empty, "API configuration deleted successfully.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting API config for '{ApiName}' from '{ServiceName}'", apiName, serviceName);
            return ApiManagementTestResult.Failed(apiName ?? string.Empty, serviceName ?? string.Empty, "Failed to delete API configuration", ex.Message);
        }
    }

    /// <summary>
    /// Deletes a logger in Azure through the manager and reports the outcome as a result. The work
    /// runs synchronously, and the outcome is wrapped in a completed task.
    /// </summary>
    public Task<ApiManagementTestResult> DeleteLoggerAsync(
        string loggerName,
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Deleting logger '{LoggerName}' from APIM service '{ServiceName}'",
            loggerName,
            serviceName);

        try
        {
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);

            if (subscription == null)
            {
                return Task.FromResult(ApiManagementTestResult.Failed(loggerName ?? string.Empty, serviceName ?? string.Empty, "Configuration not found", $"Could not find subscription '{subscriptionId}' in settings."));
            }

            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new ApiManagementServicesManager(connection, subscriptionId);

            var response = manager.DeleteApiManagementServiceLogger(resourceGroupName, serviceName, loggerName);

            // Both 200 and 204 count as success. Any other code, such as 404 for a logger that
            // does not exist, becomes a failure whose detail names that status code.
            if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent)
            {
                return Task.FromResult(ApiManagementTestResult.Succeeded(loggerName ?? string.Empty, serviceName ?? string.Empty, $"Logger '{loggerName}' deleted successfully."));
            }

            return Task.FromResult(ApiManagementTestResult.Failed(loggerName ?? string.Empty, serviceName ?? string.Empty, $"Failed to delete logger '{loggerName}'", $"Azure API returned status code {response.StatusCode}."));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting logger '{LoggerName}' from '{ServiceName}'", loggerName, serviceName);
            return Task.FromResult(ApiManagementTestResult.Failed(loggerName ?? string.Empty, serviceName ?? string.Empty, "Failed to delete logger", ex.Message));
        }
    }

    /// <summary>
    /// Builds the service overview model. Location, SKU and URLs, API and logger lists, resource
    /// counts and network status are each fetched in their own try block, so a failure in one group
    /// leaves only that group at its default. Exceptions outside those blocks, such as from parsing
    /// the application name or creating the connection, are logged and rethrown.
    /// </summary>
    public Task<object> GetServiceDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting API Management Service details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        try
        {
            // ParseApplicationName returns the name parts and the matching subscription settings
            // (or null). Part 0 is the subscription label and part 1 the resource group. A missing
            // part becomes an empty string rather than an index error.
            var result = AgentHelper.ParseApplicationName(applicationName, _settings);
            var names = result.Item1;
            var subscriptionSettings = result.Item2;
            
            var subscriptionNameAndTenant = names.Length > 0 ? names[0] : string.Empty;
            var resourceGroupName = names.Length > 1 ? names[1] : string.Empty;
            // On this page the resource itself is the APIM service, so its name is taken from
            // resourceName. The API, certificate and logger pages instead read the service from
            // name part 2.
            var serviceName = resourceName;

            string resourceState = string.Empty;
            string cacheTimeLocaltime = string.Empty;
            string location = string.Empty;
            Dictionary<string, string> tags = new();
            string sku = string.Empty;
            string capacity = string.Empty;
            string gatewayUrl = string.Empty;
            string gatewayRegionalUrl = string.Empty;
            string portalUrl = string.Empty;
            string managementApiUrl = string.Empty;
            string virtualNetworkType = string.Empty;
            string createdAtUtc = string.Empty;
            string[] publicIPAddress = Array.Empty<string>();
            string[] privateIPAddress = Array.Empty<string>();
            object[] additionalLocations = Array.Empty<object>();
            object[] networkStatuses = Array.Empty<object>();
            int totalApisCount = 0;
            int totalProductsCount = 0;
            int totalSubscriptionsCount = 0;
            int totalUsersCount = 0;
            int totalNamedValuesCount = 0;
            int totalBackendsCount = 0;
            int certificatesCount = 0;
            object[] apis = Array.Empty<object>();
            object[] loggers = Array.Empty<object>();
            string stateIcon;

            // When no subscription matches, no Azure call is made, and the model is returned with
            // empty strings, zero counts and empty arrays.
            if (subscriptionSettings != null)
            {
                // Created outside the inner try blocks, so a connection failure skips every fetch
                // and reaches the outer catch, which rethrows.
                var connection = _connectionFactory.CreateForSubscription(subscriptionSettings);
                var apimManager = new ApiManagementServicesManager(connection, subscriptionSettings.SubscriptionId);

                // Get API Management Service
                try
                {
                    // A null service leaves all service fields at their defaults. Later blocks
                    // still run, because they do not depend on this result.
                    var service = apimManager.GetApiManagementService(resourceGroupName, serviceName);
                    if (service != null)
                    {
                        location = service.Location ?? string.Empty;
                        tags = service.Tags ?? new Dictionary<string, string>();

                        sku = service.SKU?.Name ?? string.Empty;
                        capacity = service.SKU?.Capacity ?? string.Empty;

                        if (service.Properties != null)
                        {
                            resourceState = service.Properties.ProvisioningState ?? string.Empty;
                            cacheTimeLocaltime = service.Properties.ProvisioningState ?? string.Empty;
                            gatewayUrl = service.Properties.GatewayUrl ?? string.Empty;
                            gatewayRegionalUrl = service.Properties.GatewayRegionalUrl ?? string.Empty;
                            portalUrl = service.Properties.DeveloperPortalUrl ?? string.Empty;
                            managementApiUrl = service.Properties.ManagementApiUrl ?? string.Empty;
                            virtualNetworkType = service.Properties.VirtualNetworkType ?? string.Empty;
                            createdAtUtc = service.Properties.CreatedAtUtc ?? string.Empty;
                            publicIPAddress = service.Properties.PublicIPAddresses?.ToArray() ?? Array.Empty<string>();
                            privateIPAddress = service.Properties.PrivateIPAddresses?.ToArray() ?? Array.Empty<string>();
                            // Each additional region is projected to a flat anonymous object, with
                            // null strings and IP lists replaced by empty values so the view never
                            // gets a null.
                            additionalLocations = service.Properties.AdditionalLocations?.Select(al => new
                            {
                                Name = al.Location ?? string.Empty,
                                GatewayRegionalUrl = al.GatewayRegionalUrl ?? string.Empty,
                                DisableGateway = al.DisableGateway,
                                VirtualNetworkType = al.VirtualNetworkType ?? string.Empty,
                                SkuTier = al.SKU?.Tier ?? string.Empty,
                                SkuCapacity = al.SKU?.Capacity ?? string.Empty,
                                PublicIPAddress = al.PublicPAddresses?.ToArray() ?? Array.Empty<string>(),
                                PrivateIPAddress = al.PrivateIPAddresses?.ToArray() ?? Array.Empty<string>()
                            }).ToArray() ?? Array.Empty<object>();
                        }
                    }
                }
                catch (Exception serviceEx)
                {
                    _logger.LogWarning(serviceEx, "Failed to fetch API Management service details for {ServiceName}", serviceName);
                }

                // Get APIs and Loggers
                try
                {
                    // The API count is taken from the same list that is projected below, so
                    // TotalApisCount always equals the length of apis unless the projection
                    // throws.
                    var apisList = apimManager.GetApis(resourceGroupName, serviceName);
                    totalApisCount = apisList?.Count ?? 0;

                    // The settings entries saved by SaveApiAsync for this service. An API is
                    // flagged HasSpecificSettings when an entry with the same name exists,
                    // compared ignoring case.
                    var specificConfigs = subscriptionSettings?.APIManagements?.Services?.FirstOrDefault(s => string.Equals(s.Name, serviceName, StringComparison.OrdinalIgnoreCase))?.SpecificConfigurations ?? new List<ApiManagementSpecificApi>();

                    apis = apisList?.Select(a => new
                    {
                        Name = a.Name ?? string.Empty,
                        DisplayName = a.Properties?.DisplayName ?? a.Name ?? string.Empty,
                        IsOnline = a.Properties?.IsOnline ?? false,
                        IsCurrent = a.Properties?.IsCurrent ?? false,
                        Description = a.Properties?.Description ?? string.Empty,
                        SubscriptionRequired = a.Properties?.SubscriptionRequired ?? false,
                        ServiceUrl = a.Properties?.ServiceUrl ?? string.Empty,
                        HasSpecificSettings = specificConfigs.Any(c => string.Equals(c.Name, a.Name, StringComparison.OrdinalIgnoreCase))
                    })
                    .ToArray() ?? Array.Empty<object>();

                    // Loggers
                    var loggersList = apimManager.GetApiManagementServiceLoggers(resourceGroupName, serviceName);

                    // The Event Hub shown for each logger is its "name" credential. A logger
                    // without credentials or without that key shows an empty string.
                    loggers = loggersList?.Select(l => new
                    {
                        Name = l.Name ?? string.Empty,
                        EventHub = l.Properties?.Credentials != null && l.Properties.Credentials.TryGetValue("name", out var eventHub) ? eventHub ?? string.Empty : string.Empty,
                        Description = l.Properties?.Description ?? string.Empty,
                        IsBuffered = l.Properties?.IsBuffered ?? false,
                        LoggerType = l.Properties?.LoggerType ?? string.Empty
                    })
                    .ToArray() ?? Array.Empty<object>();
                }
                catch (Exception apisEx)
                {
                    _logger.LogWarning(apisEx, "Failed to fetch APIs and loggers for {ServiceName}", serviceName);
                }

                // These calls run one after another inside a single try, so a failure part-way
                // leaves the counts after it at zero. For example, if GetUserCount throws, the
                // certificate, subscription and product counts keep their values, and users, named
                // values and backends stay 0.
                try
                {
                    // Certs
                    var certsList = apimManager.GetCertificatesByServiceName(resourceGroupName, serviceName);
                    certificatesCount = certsList?.Count ?? 0;

                    // Subscriptions
                    var subs = apimManager.GetAPIManagementserviceSubscriptions(resourceGroupName, serviceName);
                    totalSubscriptionsCount = subs?.Count ?? 0;

                    // Counts
                    totalProductsCount = apimManager.GetProductCount(resourceGroupName, serviceName);
                    totalUsersCount = apimManager.GetUserCount(resourceGroupName, serviceName);
                    totalNamedValuesCount = apimManager.GetNamedValueCount(resourceGroupName, serviceName);
                    totalBackendsCount = apimManager.GetBackendCount(resourceGroupName, serviceName);

                }
                catch (Exception countEx)
                {
                    _logger.LogWarning(countEx, "Failed to fetch resource counts for {ServiceName}", serviceName);
                }

                // Network Status
                try
                {
                    // Each region's status is projected with DNS servers and connectivity entries.
                    // A missing NetworkStatus gives empty arrays instead of a null.
                    var statuses = apimManager.GetApiManagementServiceNetworkStatus(resourceGroupName, serviceName);
                    networkStatuses = statuses?.Select(ns => new
                    {
                        Location = ns.Location ?? string.Empty,
                        NetworkStatus = new
                        {
                            DnsServers = ns.NetworkStatus?.DnsServers?.ToArray() ?? Array.Empty<string>(),
                            ConnectivityStatus = ns.NetworkStatus?.ConnectivityStatus?.Select(cs => new
                            {
                                Name = cs.Name ?? string.Empty,
                                ResourceType = cs.ResourceType ?? string.Empty,
                                Status = cs.Status ?? string.Empty,
                                Error = cs.Error ?? string.Empty,
                                IsOptional = cs.IsOptional,
                                LastStatusChange = cs.LastStatusChange ?? string.Empty,
                                LastUpdated = cs.LastUpdated ?? string.Empty
                            }).ToArray() ?? Array.Empty<object>()
                        }
                    })
                    .ToArray() ?? Array.Empty<object>();
                }
                catch (Exception nsEx)
                {
                    _logger.LogWarning(nsEx, "Failed to fetch network status for {ServiceName}", serviceName);
                }
            }

            // The icon comes from the provisioning state. When the service could not be read, the
            // state is empty and the icon falls back to the question mark.
            stateIcon = MapStateIcon(resourceState);

            // Tags are sent as a list of {key, value} objects rather than a dictionary. A service
            // without tags gives an empty list.
            return Task.FromResult<object>(new
            {
                ResourceName = resourceName,
                ServiceName = serviceName,
                ServiceType = "API Management Service",
                PortalLink = _portalLinkService.GetApiManagementPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroupName, serviceName) ?? string.Empty,
                StateIcon = stateIcon,
                ResourceState = resourceState,
                CacheTimeFormatted = resourceState,
                CacheTimeLocaltime = cacheTimeLocaltime,
                Location = location,
                SubscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscriptionSettings?.DisplayName, subscriptionSettings?.SubscriptionId),
                SubscriptionTenantId = subscriptionSettings?.TenantId ?? string.Empty,
                ResourceGroupName = resourceGroupName,
                Sku = sku,
                Capacity = capacity,
                PricingTier = sku,
                GatewayUrl = gatewayUrl,
                GatewayRegionalUrl = gatewayRegionalUrl,
                PortalUrl = portalUrl,
                ManagementApiUrl = managementApiUrl,
                PlatformVersion = virtualNetworkType,
                CreatedAtUtc = createdAtUtc,
                PublicIPAddress = publicIPAddress,
                PrivateIPAddress = privateIPAddress,
                additionalLocations = additionalLocations,
                networkStatuses = networkStatuses,
                TotalApisCount = totalApisCount,
                TotalProductsCount = totalProductsCount,
                TotalSubscriptions = totalSubscriptionsCount,
                TotalUsers = totalUsersCount,
                TotalNamedValues = totalNamedValuesCount,
                TotalBackends = totalBackendsCount,
                CertificatesCount = certificatesCount,
                loggers = loggers,
                apis = apis,
                Tag = tags.Select(t => new { key = t.Key, value = t.Value }).ToList<object>()
            });
        }
        catch (Exception ex)
        {
            // The error is logged here and then rethrown, so callers still receive the original
            // exception.
            _logger.LogError(ex, "Error getting API Management Service details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the model for one API: its details, operations (first page only), products and tags,
    /// plus the service location and tags. Operations and products are fetched only after the API
    /// itself has been read. Tags and service details are fetched whatever happened to the API
    /// call.
    /// </summary>
    public Task<object> GetApiDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting API details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        try
        {
            var result = AgentHelper.ParseApplicationName(applicationName, _settings);
            var images = result.Item1;
            var subscriptionSettings = result.Item2;

            var subscriptionNameAndTenant = images.Length > 0 ? images[0] : string.Empty;
            var resourceGroupName = images.Length > 1 ? images[1] : string.Empty;
            // Here the APIM service name is name part 2. Fewer than three parts give an empty
            // service name, so the Azure calls below are made with an empty name.
            var serviceName = images.Length > 2 ? images[2] : string.Empty;

            // resourceName may carry the API id in trailing parentheses. See
            // ExtractApiNameFromResourceName.
            var apiName = ExtractApiNameFromResourceName(resourceName);

            string name = string.Empty;
            string displayName = string.Empty;
            string description = string.Empty;
            // These defaults describe an offline REST API. They are what the page shows when the
            // API cannot be read.
            string stateText = "Offline";
            string stateIcon = "fa-times-circle text-danger";
            string behaviourText = "REST";
            string apiUrlSuffix = String.Empty;
            string apiProtocols = String.Empty;
            string apiRevision = String.Empty;
            string apiVersion = String.Empty;
            int totalCount = 0;
            bool isSubscriptionRequired = false;
            bool isApiVersionSet = false;
            bool isCurrent = false;
            string url = String.Empty;
            string publicUrl = String.Empty;
            string subscriptionKeyHeader = String.Empty;
            string location = String.Empty;
            string urlSuffix = String.Empty;
            object[] serviceTags = Array.Empty<object>();
            object[] tags = Array.Empty<object>();
            string resourceId = String.Empty;
            object[] operationsPageContent = Array.Empty<object>();
            object[] products = Array.Empty<object>();

            if (subscriptionSettings != null)
            {
                var connection = _connectionFactory.CreateForSubscription(subscriptionSettings);
                var apimManager = new ApiManagementServicesManager(connection, subscriptionSettings.SubscriptionId);

                // Get API details
                try
                {
                    var api = apimManager.GetApi(resourceGroupName, serviceName, apiName);
                    if (api?.Properties != null)
                    {
                        name = api.Properties.DisplayName ?? api.Name ?? string.Empty;
                        displayName = api.Properties.DisplayName ?? string.Empty;
                        description = api.Properties.Description ?? string.Empty;
                        stateText = api.Properties.IsOnline ? "Online" : "Offline";
                        stateIcon = api.Properties.IsOnline ? "fa-check-circle text-success" : "fa-times-circle text-danger";
                        // The API counts as WebSocket when any of its protocols contains "ws",
                        // ignoring case: "ws" or "wss" match, while "http" and "https" do not.
                        behaviourText = api.Properties.Protocols?.Any(p => p.Contains("ws", StringComparison.OrdinalIgnoreCase)) == true ? "WebSocket" : "REST";
                        apiUrlSuffix = api.Properties.Path ?? string.Empty;
                        apiProtocols = api.Properties.Protocols != null ? string.Join(", ", api.Properties.Protocols) : string.Empty;
                        apiRevision = api.Properties.ApiRevision ?? string.Empty;
                        apiVersion = api.Properties.ApiVersion ?? string.Empty;
                        isSubscriptionRequired = api.Properties.SubscriptionRequired;
                        isApiVersionSet = !string.IsNullOrEmpty(api.Properties.ApiVersionSetId); // View expects isApiVersionSet to be boolean
                        isCurrent = api.Properties.IsCurrent;

                        url = api.Properties.ServiceUrl ?? string.Empty;
                        publicUrl = apiProtocols;
                        subscriptionKeyHeader = api.Properties.SubscriptionKeyParameterNames?.Header ?? string.Empty;
                        urlSuffix = api.Properties.Path ?? string.Empty;

                        // Operations
                        try
                        {
                            // Nested inside the API block because the operation paths need
                            // api.Properties.Path. If GetApi throws or returns no properties,
                            // operations and products stay empty.
                            var ops = apimManager.GetOperations(resourceGroupName, serviceName, apiName);
                            totalCount = ops?.Count ?? 0;
                            var apiPath = string.IsNullOrEmpty(api.Properties.Path) ? string.Empty : "/" + api.Properties.Path;
                            // Operations are sorted by display name, falling back to the operation
                            // name, so page 1 shows a stable first ten. Each template URL is
                            // prefixed with "/" plus the API path. For example, path "orders" and
                            // template "/{id}" give "/orders/{id}".
                            operationsPageContent = ops?.OrderBy(o => o.Properties?.DisplayName ?? o.Name ?? string.Empty).Select(o =>
                            {
                                var method = o.Properties?.Method ?? string.Empty;
                                // DELETE is red, PUT amber, POST blue. Every other method,
                                // including GET, PATCH and an empty method, is green. The
                                // comparison ignores case.
                                var mColor = method.Equals("DELETE", StringComparison.OrdinalIgnoreCase) ? "text-danger" : method.Equals("PUT", StringComparison.OrdinalIgnoreCase) ? "text-warning" : method.Equals("POST", StringComparison.OrdinalIgnoreCase) ? "text-info" : "text-success";

                                return new
                                {
                                    Method = method,
                                    MethodColor = mColor,
                                    DisplayName = o.Properties?.DisplayName ?? o.Name ?? string.Empty,
                                    TemplateUrl = apiPath + (o.Properties?.urlTemplate ?? string.Empty),
                                    Description = o.Properties?.Description ?? string.Empty
                                };
                            }).ToArray() ?? Array.Empty<object>();
                        }
                        catch (Exception opsEx)
                        {
                            _logger.LogWarning(opsEx, "Failed to fetch operations for {ResourceName} in {ServiceName}", resourceName, serviceName);
                        }

                        // Products
                        try
                        {
                            // Products have their own try, so a product failure keeps the
                            // operations already loaded.
                            var prods = apimManager.GetApiProduct(resourceGroupName, serviceName, apiName);
                            products = prods?.Select(p => new
                            {
                                DisplayName = p.Properties?.DisplayName ?? p.Name ?? string.Empty,
                                Description = p.Properties?.Description ?? string.Empty
                            })
                            .ToArray() ?? Array.Empty<object>();
                        }
                        catch (Exception prodsEx)
                        {
                            _logger.LogWarning(prodsEx, "Failed to fetch products for {ResourceName} in {ServiceName}", resourceName, serviceName);
                        }
                    }
                }
                catch (Exception apiEx)
                {
                    _logger.LogWarning(apiEx, "Failed to fetch API details for {ResourceName} in {ServiceName}", resourceName, serviceName);
                }

                // Tags
                try
                {
                    // Tags are fetched outside the API block, so they still appear even if GetApi
                    // failed. Both the key and, when no display name exists, the value use the tag
                    // name.
                    var apiTags = apimManager.GetApiTags(resourceGroupName, serviceName, apiName);
                    tags = apiTags?.TagContracts?.Select(t => new
                    {
                        key = t.Name ?? string.Empty,
                        value = t.Properties?.DisplayName ?? t.Name ?? string.Empty
                    })
                    .ToArray() ?? Array.Empty<object>();
                }
                catch (Exception tagsEx)
                {
                    _logger.LogWarning(tagsEx, "Failed to fetch API tags for {ResourceName} in {ServiceName}", resourceName, serviceName);
                }

                // Service Details
                try
                {
                    var service = apimManager.GetApiManagementService(resourceGroupName, serviceName);
                    if (service != null)
                    {
                        location = service.Location ?? string.Empty;
                        // The ARM id is assembled from the parts at hand and set only when the
                        // service was found. With no service, PortalLink stays empty.
                        resourceId = $"/subscriptions/{subscriptionSettings?.SubscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ApiManagement/service/{serviceName}";
                    }

                    var sTags = apimManager.GetApiManagementServiceTags(resourceGroupName, serviceName);
                    serviceTags = sTags?.TagContracts?.Select(t => new
                    {
                        key = t.Name ?? string.Empty,
                        value = t.Properties?.DisplayName ?? t.Name ?? string.Empty
                    })
                    .ToArray() ?? Array.Empty<object>();
                }
                catch (Exception svcEx)
                {
                    _logger.LogWarning(svcEx, "Failed to fetch service details for {ServiceName}", serviceName);
                }
            }

            // Only the first ten operations are sent, and page 1 is always current. For example,
            // 23 operations give ResultCount 23, ShowCount 10 and PageCount ceil(2.3) = 3. With no
            // operations, PageCount is still 1, so the pager always has one entry.
            var totalResults = operationsPageContent.Length;
            var paginatedOperations = operationsPageContent.Take(10).ToArray();
            var totalPages = totalResults == 0 ? 1 : (int)Math.Ceiling(totalResults / 10.0);
            // One pager entry is made per page, with page 1 marked "active".
            // GetApiTestViewModelAsync builds the same structure but honours a requested page.
            var paginatedOperationsPageRange = Enumerable.Range(1, totalPages).Select(p => new { PageNumber = p, PageNumberString = p.ToString(), ActivePageString = p == 1 ? "active" : string.Empty }).ToArray<object>();

            // The host name is the service name in lowercase with ".azure-api.net" appended, or
            // empty when there is no service name.
            var apiModel = new
            {
                Name = name,
                ServiceName = serviceName,
                HostName = string.IsNullOrEmpty(serviceName) ? string.Empty : serviceName.ToLower() + ".azure-api.net",
                Operations = paginatedOperations,
                HasProducts = products.Length != 0,
                Products = products,
                PaginatedOperations = new
                {
                    ResultCount = totalResults,
                    ShowCount = paginatedOperations.Length,
                    CurrentPage = 1,
                    PageCount = totalPages,
                    PageRange = paginatedOperationsPageRange
                }
            };

            // IsSubscriptionRequired is sent as the "checked" attribute string, while
            // IsApiVersionSet and IsCurrent stay booleans. ApiDetailsLink passes the raw
            // resourceName, not the extracted API id, to the link service.
            return Task.FromResult<object>(new
            {
                ResourceName = resourceName,
                Name = name,
                DisplayName = displayName,
                Description = description,
                ServiceName = serviceName,
                PortalLink = resourceId,
                ServiceType = "API Management Service - API",
                StateIcon = stateIcon,
                StateText = stateText,
                ApiPortalLink = _portalLinkService.GetApiManagementPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroupName, serviceName) ?? string.Empty,
                ApiDetailsLink = _portalLinkService.GetApiManagementApiPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroupName, serviceName, resourceName) ?? string.Empty,
                ResourceGroupName = resourceGroupName,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscriptionSettings?.DisplayName, subscriptionSettings?.SubscriptionId),
                SubscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty,
                SubscriptionTenantId = subscriptionSettings?.TenantId ?? string.Empty,
                Behaviour = behaviourText,
                ApiUrlSuffix = apiUrlSuffix,
                ApiProtocols = apiProtocols,
                ApiRevision = apiRevision,
                ApiVersion = apiVersion,
                TotalCount = totalCount,
                IsSubscriptionRequired = isSubscriptionRequired ? "checked" : string.Empty,
                IsApiVersionSet = isApiVersionSet,
                IsCurrent = isCurrent,
                Url = url,
                PublicUrl = publicUrl,
                SubscriptionKeyHeader = subscriptionKeyHeader,
                ServiceTag = serviceTags,
                Tags = tags,
                ServiceLocation = location,
                UrlSuffix = urlSuffix,
                ApiName = serviceName,
                Api = apiModel
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting API details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the edit form for one API: protocols, subscription key header, subscription
    /// requirement and URL suffix, API and service tags, the service location, and whether the API
    /// already has an entry in the settings. Each fetch fails on its own, and the form falls back
    /// to empty values.
    /// </summary>
    public Task<object> GetApiEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting API edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        try
        {
            var result = AgentHelper.ParseApplicationName(applicationName, _settings);
            var images = result.Item1;
            var subscriptionSettings = result.Item2;

            var subscriptionNameAndTenant = images.Length > 0 ? images[0] : string.Empty;
            var resourceGroupName = images.Length > 1 ? images[1] : string.Empty;
            var serviceName = images.Length > 2 ? images[2] : string.Empty;

            var apiId = ExtractApiNameFromResourceName(resourceName);

            string location = string.Empty;
            string apiProtocols = string.Empty;
            string subscriptionKeyHeader = string.Empty;
            string isSubscriptionRequired = string.Empty;
            string apiUrlSuffix = string.Empty;
            object[] serviceTags = Array.Empty<object>();
            object[] tags = Array.Empty<object>();

            // True unless the settings hold an entry with this API id under this service (both
            // compared ignoring case). A missing subscription, service or list therefore also
            // counts as new, and the form treats the API as not yet configured.
            bool isNewApi = subscriptionSettings?.APIManagements?.Services?.FirstOrDefault(s => string.Equals(s.Name, serviceName, StringComparison.OrdinalIgnoreCase))?.SpecificConfigurations?.Any(c => string.Equals(c.Name, apiId, StringComparison.OrdinalIgnoreCase)) != true;

            if (subscriptionSettings != null)
            {
                var connection = _connectionFactory.CreateForSubscription(subscriptionSettings);
                var apimManager = new ApiManagementServicesManager(connection, subscriptionSettings.SubscriptionId);

                // Get API details
                try
                {
                    var api = apimManager.GetApi(resourceGroupName, serviceName, apiId);
                    if (api?.Properties != null)
                    {
                        apiProtocols = api.Properties.Protocols != null ? string.Join(", ", api.Properties.Protocols) : string.Empty;
                        subscriptionKeyHeader = api.Properties.SubscriptionKeyParameterNames?.Header ?? string.Empty;
                        // The flag is turned into the "checked" attribute string here, so the view
                        // can place it straight into a checkbox.
                        isSubscriptionRequired = api.Properties.SubscriptionRequired ? "checked" : string.Empty;
                        apiUrlSuffix = api.Properties.Path ?? string.Empty;
                    }
                }
                catch (Exception apiEx)
                {
                    _logger.LogWarning(apiEx, "Failed to fetch API details for {ResourceName} in {ServiceName}", resourceName, serviceName);
                }

                // Tags
                try
                {
                    var apiTags = apimManager.GetApiTags(resourceGroupName, serviceName, apiId);
                    tags = apiTags?.TagContracts?.Select(t => new
                    {
                        key = t.Name ?? string.Empty,
                        value = t.Properties?.DisplayName ?? t.Name ?? string.Empty
                    })
                    .ToArray() ?? Array.Empty<object>();
                }
                catch (Exception tagsEx)
                {
                    _logger.LogWarning(tagsEx, "Failed to fetch API tags for {ResourceName} in {ServiceName}", resourceName, serviceName);
                }

                // Service Details
                try
                {
                    var service = apimManager.GetApiManagementService(resourceGroupName, serviceName);
                    if (service != null)
                    {
                        location = service.Location ?? string.Empty;
                    }

                    var sTags = apimManager.GetApiManagementServiceTags(resourceGroupName, serviceName);
                    serviceTags = sTags?.TagContracts?.Select(t => new
                    {
                        key = t.Name ?? string.Empty,
                        value = t.Properties?.DisplayName ?? t.Name ?? string.Empty
                    })
                    .ToArray() ?? Array.Empty<object>();
                }
                catch (Exception svcEx)
                {
                    _logger.LogWarning(svcEx, "Failed to fetch service details for {ServiceName}", serviceName);
                }
            }

            // PortalLink points to the service, and ApiPortalLink to the API, which is identified
            // by the raw resourceName.
            return Task.FromResult<object>(new
            {
                ResourceName = resourceName,
                ServiceName = serviceName,
                PortalLink = _portalLinkService.GetApiManagementPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroupName, serviceName) ?? string.Empty,
                ApiPortalLink = _portalLinkService.GetApiManagementApiPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroupName, serviceName, resourceName) ?? string.Empty,
                SubscriptionTenantId = subscriptionSettings?.TenantId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscriptionSettings?.DisplayName, subscriptionSettings?.SubscriptionId),
                SubscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty,
                ResourceGroupName = resourceGroupName,
                ServiceLocation = location,
                ServiceTag = serviceTags,
                Tags = tags,
                ApiProtocols = apiProtocols,
                SubscriptionKeyHeader = subscriptionKeyHeader,
                IsSubscriptionRequired = isSubscriptionRequired,
                ApiUrlSuffix = apiUrlSuffix,
                ApiName = serviceName,
                IsNewApi = isNewApi
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting API edit view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the API test page: one page of operations, each with a full gateway URL and
    /// serialized template parameters, plus products, tags and the service location. Paging follows
    /// the requested page, unlike the details page, which is fixed to page 1.
    /// </summary>
    public Task<object> GetApiTestViewModelAsync(string resourceName, string applicationName, int page = 1, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting API test view model for {ResourceName} in {ApplicationName} (page: {Page})", resourceName, applicationName, page);
        try
        {
            var result = AgentHelper.ParseApplicationName(applicationName, _settings);
            var names = result.Item1;
            var subscriptionSettings = result.Item2;

            var subscriptionNameAndTenant = names.Length > 0 ? names[0] : string.Empty;
            var resourceGroupName = names.Length > 1 ? names[1] : string.Empty;
            var serviceName = names.Length > 2 ? names[2] : string.Empty;

            var apiName = ExtractApiNameFromResourceName(resourceName);
            // Page numbers below 1 (0 or negative) are treated as page 1. A page past the end is
            // kept as given and simply produces an empty slice.
            var currentPage = page < 1 ? 1 : page;

            string location = string.Empty;
            string subscriptionKeyHeader = string.Empty;
            object[] tags = Array.Empty<object>();
            object[] operationsPageContent = Array.Empty<object>();
            object[] products = Array.Empty<object>();

            if (subscriptionSettings != null)
            {
                var connection = _connectionFactory.CreateForSubscription(subscriptionSettings);
                var apimManager = new ApiManagementServicesManager(connection, subscriptionSettings.SubscriptionId);

                // Get API details
                try
                {
                    var api = apimManager.GetApi(resourceGroupName, serviceName, apiName);
                    if (api?.Properties != null)
                    {
                        // The variable holds the "checked" string for the API's
                        // SubscriptionRequired flag, and it is sent as IsSubscriptionRequired
                        // below.
                        subscriptionKeyHeader = api.Properties.SubscriptionRequired ? "checked" : string.Empty;

                        // Operations
                        try
                        {
                            var ops = apimManager.GetOperations(resourceGroupName, serviceName, apiName);
                            var apiPath = string.IsNullOrEmpty(api.Properties.Path) ? string.Empty : "/" + api.Properties.Path;
                            var fullUrlBase = "https://" + serviceName.ToLower() + ".azure-api.net";

                            operationsPageContent = ops?.OrderBy(o => o.Properties?.DisplayName ?? o.Name ?? string.Empty)
                                .Select(o =>
                                {
                                    var method = o.Properties?.Method ?? string.Empty;
                                    var mColor = method.Equals("DELETE", StringComparison.OrdinalIgnoreCase) ? "text-danger" : method.Equals("PUT", StringComparison.OrdinalIgnoreCase) ? "text-warning" : method.Equals("POST", StringComparison.OrdinalIgnoreCase) ? "text-info" : "text-success";
                                    var templateUrl = apiPath + (o.Properties?.urlTemplate ?? string.Empty);

                                    // TemplateParameters is sent as a single-quoted string from
                                    // SerializeTemplateParameters, not as an object, so the view
                                    // gets text it can embed.
                                    return new
                                    {
                                        Method = method,
                                        MethodColor = mColor,
                                        DisplayName = o.Properties?.DisplayName ?? o.Name ?? string.Empty,
                                        TemplateUrl = templateUrl,
                                        Description = o.Properties?.Description ?? string.Empty,
                                        TemplateParameters = SerializeTemplateParameters(o.Properties?.TemplateParameters),
                                        FullRequestUrl = fullUrlBase + templateUrl
                                    };
                                }).ToArray() ?? Array.Empty<object>();
                        }
                        catch (Exception opsEx)
                        {
                            _logger.LogWarning(opsEx, "Failed to fetch operations for {ResourceName} in {ServiceName}", resourceName, serviceName);
                        }

                        // Products
                        try
                        {
                            var prods = apimManager.GetApiProduct(resourceGroupName, serviceName, apiName);
                            products = prods?.Select(p => new
                            {
                                DisplayName = p.Properties?.DisplayName ?? p.Name ?? string.Empty,
                                Description = p.Properties?.Description ?? string.Empty
                            })
                            .ToArray() ?? Array.Empty<object>();
                        }
                        catch (Exception prodsEx)
                        {
                            _logger.LogWarning(prodsEx, "Failed to fetch products for {ResourceName} in {ServiceName}", resourceName, serviceName);
                        }
                    }
                }
                catch (Exception apiEx)
                {
                    _logger.LogWarning(apiEx, "Failed to fetch API details for {ResourceName} in {ServiceName}", resourceName, serviceName);
                }

                // Tags
                try
                {
                    var apiTags = apimManager.GetApiTags(resourceGroupName, serviceName, apiName);
                    tags = apiTags?.TagContracts?.Select(t => new
                    {
                        key = t.Name ?? string.Empty,
                        value = t.Properties?.DisplayName ?? t.Name ?? string.Empty
                    })
                    .ToArray() ?? Array.Empty<object>();
                }
                catch (Exception tagsEx)
                {
                    _logger.LogWarning(tagsEx, "Failed to fetch API tags for {ResourceName} in {ServiceName}", resourceName, serviceName);
                }

                // Service details
                try
                {
                    var service = apimManager.GetApiManagementService(resourceGroupName, serviceName);
                    if (service != null)
                    {
                        location = service.Location ?? string.Empty;
                    }
                }
                catch (Exception svcEx)
                {
                    _logger.LogWarning(svcEx, "Failed to fetch service details for {ServiceName}", serviceName);
                }
            }

            var totalResults = operationsPageContent.Length;
            // Takes the requested ten-item slice. For example, page 3 with 23 operations skips 20
            // and takes 3, so ShowCount is 3. Page 5 with the same data gives an empty slice.
            var paginatedOperations = operationsPageContent
                .Skip(10 * (currentPage - 1))
                .Take(10)
                .ToArray();
            var totalPages = totalResults == 0 ? 1 : (int)Math.Ceiling(totalResults / 10.0);
            // Each page is marked active only if it equals currentPage. For a page past the end,
            // no entry is marked active.
            var paginatedOperationsPageRange = Enumerable
                .Range(1, totalPages)
                .Select(p => new
                {
                    PageNumber = p,
                    PageNumberString = p.ToString(),
                    ActivePageString = p == currentPage ? "active" : string.Empty
                })
                .ToArray<object>();

            var apiModel = new
            {
                Name = apiName,
                ServiceName = serviceName,
                HostName = string.IsNullOrEmpty(serviceName) ? string.Empty : serviceName.ToLower() + ".azure-api.net",
                Operations = paginatedOperations,
                HasProducts = products.Length != 0,
                Products = products,
                PaginatedOperations = new
                {
                    ResultCount = totalResults,
                    ShowCount = paginatedOperations.Length,
                    CurrentPage = currentPage,
                    PageCount = totalPages,
                    PageRange = paginatedOperationsPageRange
                }
            };

            // PortalLink here comes from the API-level link using the extracted API id, while the
            // details and edit pages pass resourceName for that link.
            return Task.FromResult<object>(new
            {
                ResourceName = resourceName,
                ServiceName = serviceName,
                PortalLink = _portalLinkService.GetApiManagementApiPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroupName, serviceName, apiName) ?? string.Empty,
                SubscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscriptionSettings?.DisplayName, subscriptionSettings?.SubscriptionId),
                SubscriptionTenantId = subscriptionSettings?.TenantId ?? string.Empty,
                ServiceLocation = location,
                ResourceGroupName = resourceGroupName,
                Tags = tags,
                IsSubscriptionRequired = subscriptionKeyHeader,
                Api = apiModel
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting API test view model for {ResourceName}", resourceName);
            throw;
        }
    }


    /// <summary>
    /// Builds the certificate details page. The service location, tags and portal link come from
    /// the APIM service, and the subject, thumbprint, expiry and link come from the certificate
    /// named by resourceName. The thresholds come from subscription-level settings. The connection
    /// is created inside a try, so a failure there gives a page of defaults instead of an
    /// exception.
    /// </summary>
    public Task<object> GetCertificateDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting APIM Certificate details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        try
        {
            var result = AgentHelper.ParseApplicationName(applicationName, _settings);
            var names = result.Item1;
            var subscriptionSettings = result.Item2;

            var subscriptionNameAndTenant = names.Length > 0 ? names[0] : string.Empty;
            var resourceGroupName = names.Length > 1 ? names[1] : string.Empty;
            var serviceName = names.Length > 2 ? names[2] : string.Empty;

            // Thresholds live on the subscription, not on each service. When none are configured,
            // a new default config object supplies the limits.
            var certificatesConfig = subscriptionSettings?.APIManagements?.Certificates ?? new Gallerel.Agent.Azure.Settings.ApiManagement.ApiManagementCertificateConfig();

            string location = string.Empty;
            // The link service supplies the first link. It is replaced below by a link built from
            // the service's ARM id when Azure returns one.
            string portalLink = _portalLinkService.GetApiManagementPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroupName, serviceName) ?? string.Empty;
            string certLink = string.Empty;
            string subject = string.Empty;
            string thumbprint = string.Empty;
            string expiresString = string.Empty;
            Dictionary<string, string> tags = new();

            try
            {
                if (subscriptionSettings != null)
                {
                    var connection = _connectionFactory.CreateForSubscription(subscriptionSettings);
                    var apimManager = new ApiManagementServicesManager(connection, subscriptionSettings.SubscriptionId);

                    // Get APIM service details
                    try
                    {
                        var service = apimManager.GetApiManagementService(resourceGroupName, serviceName);
                        if (service != null)
                        {
                            location = service.Location ?? string.Empty;
                            tags = service.Tags ?? new Dictionary<string, string>();

                            if (!string.IsNullOrWhiteSpace(service.Id))
                            {
                                // The portal resource link is built by appending the service's ARM
                                // id to the portal resource prefix. A blank Id keeps the link
                                // service value.
                                portalLink = "https://portal.azure.com/#resource" + service.Id;
                            }
                        }
                    }
                    catch (Exception serviceEx)
                    {
                        _logger.LogWarning(serviceEx, "Failed to fetch APIM service details for {ServiceName}", serviceName);
                    }

                    // Get cert details
                    try
                    {
                        // resourceName is used directly as the certificate name within the
                        // service. No parenthesis extraction is applied here.
                        var cert = apimManager.GetCertificateByServiceName(resourceGroupName, serviceName, resourceName);
                        if (cert != null)
                        {
                            subject = cert.Properties?.Subject ?? string.Empty;
                            thumbprint = cert.Properties?.Thumbprint ?? string.Empty;
                            // The expiry is formatted as "yyyy-MM-dd HH:mm:ss", for example
                            // "2030-01-31 23:59:59". When Properties is null the result is an
                            // empty string.
                            expiresString = cert.Properties?.ExpirationDate.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;

                            if (!string.IsNullOrWhiteSpace(cert.Id))
                            {
                                certLink = "https://portal.azure.com/#resource" + cert.Id;
                            }
                        }
                    }
                    catch (Exception certEx)
                    {
                        _logger.LogWarning(certEx, "Failed to fetch APIM certificate details for {ResourceName}", resourceName);
                    }
                }
            }
            catch (Exception connEx)
            {
                // Catches failures in creating the connection or the manager. The page is still
                // returned with whatever was collected before the failure.
                _logger.LogWarning(connEx, "Failed to connect to Azure for Certificate details {ResourceName}", resourceName);
            }

            // WarningLimit and ErrorLimit come from the settings, not from Azure, so they appear
            // even when every Azure call failed.
            return Task.FromResult<object>(new
            {
                ResourceName = resourceName,
                ServiceType = "API Management Service - Certificate",
                ServiceName = serviceName,
                Location = location,
                PortalLink = portalLink,
                CertLink = certLink,
                SubscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscriptionSettings?.DisplayName, subscriptionSettings?.SubscriptionId),
                ResourceGroupName = resourceGroupName,
                SubscriptionTenantId = subscriptionSettings?.TenantId ?? string.Empty,
                Subject = subject,
                Thumbprint = thumbprint,
                ExpiresString = expiresString,
                WarningLimit = certificatesConfig.WarningLimit,
                ErrorLimit = certificatesConfig.ErrorLimit,
                Tags = tags.Select(t => new
                {
                    key = t.Key,
                    value = t.Value
                })
                .ToArray<object>()
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting APIM Certificate details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the certificate edit form with the same Azure data and fallbacks as the details page.
    /// It adds the application name, a Scope with the subscription label and resource group, and
    /// the stored Description next to the limits, which the form posts back through
    /// SaveCertificateThresholdsAsync.
    /// </summary>
    public Task<object> GetCertificateEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting APIM Certificate edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        try
        {
            var result = AgentHelper.ParseApplicationName(applicationName, _settings);
            var names = result.Item1;
            var subscriptionSettings = result.Item2;

            var subscriptionNameAndTenant = names.Length > 0 ? names[0] : string.Empty;
            var resourceGroupName = names.Length > 1 ? names[1] : string.Empty;
            var serviceName = names.Length > 2 ? names[2] : string.Empty;

            var certificatesConfig = subscriptionSettings?.APIManagements?.Certificates ?? new Gallerel.Agent.Azure.Settings.ApiManagement.ApiManagementCertificateConfig();

            string location = string.Empty;
            string portalLink = _portalLinkService.GetApiManagementPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroupName, serviceName) ?? string.Empty;
            string certLink = string.Empty;
            string subject = string.Empty;
            string thumbprint = string.Empty;
            string expiresString = string.Empty;
            Dictionary<string, string> tags = new();

            try
            {
                if (subscriptionSettings != null)
                {
                    var connection = _connectionFactory.CreateForSubscription(subscriptionSettings);
                    var apimManager = new ApiManagementServicesManager(connection, subscriptionSettings.SubscriptionId);

                    // Get APIM service details
                    try
                    {
                        var service = apimManager.GetApiManagementService(resourceGroupName, serviceName);
                        if (service != null)
                        {
                            location = service.Location ?? string.Empty;
                            tags = service.Tags ?? new Dictionary<string, string>();

                            if (!string.IsNullOrWhiteSpace(service.Id))
                            {
                                portalLink = "https://portal.azure.com/#resource" + service.Id;
                            }
                        }
                    }
                    catch (Exception serviceEx)
                    {
                        _logger.LogWarning(serviceEx, "Failed to fetch APIM service details for {ServiceName}", serviceName);
                    }

                    // Get cert details
                    try
                    {
                        var cert = apimManager.GetCertificateByServiceName(resourceGroupName, serviceName, resourceName);
                        if (cert != null)
                        {
                            subject = cert.Properties?.Subject ?? string.Empty;
                            thumbprint = cert.Properties?.Thumbprint ?? string.Empty;
                            expiresString = cert.Properties?.ExpirationDate.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;

                            if (!string.IsNullOrWhiteSpace(cert.Id))
                            {
                                certLink = "https://portal.azure.com/#resource" + cert.Id;
                            }
                        }
                    }
                    catch (Exception certEx)
                    {
                        _logger.LogWarning(certEx, "Failed to fetch APIM certificate details for {ResourceName}", resourceName);
                    }
                }
            }
            catch (Exception connEx)
            {
                _logger.LogWarning(connEx, "Failed to connect to Azure for Certificate edit {ResourceName}", resourceName);
            }

            // IntegrationModuleConfig holds the current stored threshold values, so the form opens
            // with what SaveCertificateThresholdsAsync last wrote.
            return Task.FromResult<object>(new
            {
                ServiceType = "API Management Service - Certificate",
                PortalLink = portalLink,
                CertLink = certLink,
                SubscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscriptionSettings?.DisplayName, subscriptionSettings?.SubscriptionId),
                ResourceGroupName = resourceGroupName,
                SubscriptionTenantId = subscriptionSettings?.TenantId ?? string.Empty,
                Tags = tags.Select(t => new
                {
                    key = t.Key,
                    value = t.Value
                })
                .ToArray<object>(),
                Location = location,
                Subject = subject,
                ExpiresString = expiresString,
                Thumbprint = thumbprint,
                ApplicationName = applicationName,
                ResourceName = resourceName,
                ServiceName = serviceName,
                Scope = new
                {
                    SubscriptionNameAndTenant = subscriptionNameAndTenant,
                    ResourceGroupName = resourceGroupName
                },
                IntegrationModuleConfig = new
                {
                    Description = certificatesConfig.Description,
                    WarningLimit = certificatesConfig.WarningLimit,
                    ErrorLimit = certificatesConfig.ErrorLimit
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting APIM Certificate edit view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the logger details page from the logger named by resourceName and the service's
    /// location and tags. The logger fetch and the service fetch share the outer try, so an
    /// exception while reading the logger skips the service lookup as well.
    /// </summary>
    public Task<object> GetLoggerDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting APIM Logger details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        try
        {
            var result = AgentHelper.ParseApplicationName(applicationName, _settings);
            var names = result.Item1;
            var subscriptionSettings = result.Item2;
            
            var subscriptionNameAndTenant = names.Length > 0 ? names[0] : string.Empty;
            var resourceGroupName = names.Length > 1 ? names[1] : string.Empty;
            var serviceName = names.Length > 2 ? names[2] : string.Empty;

            string loggerType = string.Empty;
            string description = string.Empty;
            string eventHubName = string.Empty;
            string connectionString = string.Empty;
            string connectionStringMasked = string.Empty;
            string resourceId = string.Empty;
            // A logger that cannot be read shows as buffered ("Yes"/"checked"), because this
            // starts as true and only a fetched logger can change it.
            bool isBuffered = true;
            string resourceLink = string.Empty;

            string location = string.Empty;
            Dictionary<string, string> tags = new();

            try
            {
                if (subscriptionSettings != null)
                {
                    var connection = _connectionFactory.CreateForSubscription(subscriptionSettings);
                    var apimManager = new ApiManagementServicesManager(connection, subscriptionSettings.SubscriptionId);

                    // Get logger details
                    var logger = apimManager.GetApiManagementServiceLogger(resourceGroupName, serviceName, resourceName);
                    // A logger without Properties leaves every logger field at its default, but
                    // the service fetch below still runs.
                    if (logger?.Properties != null)
                    {
                        loggerType = logger.Properties.LoggerType ?? string.Empty;
                        description = logger.Properties.Description ?? string.Empty;
                        resourceId = logger.Properties.ResourceId ?? string.Empty;
                        isBuffered = logger.Properties.IsBuffered;

                        if (logger.Properties.Credentials != null)
                        {
                            logger.Properties.Credentials.TryGetValue("name", out var eventHub);
                            eventHubName = eventHub ?? string.Empty;
                            
                            logger.Properties.Credentials.TryGetValue("connectionString", out var connStr);
                            connectionString = connStr ?? string.Empty;
                            
                            if (connectionString.Length > 10)
                            {
                                connectionStringMasked = connectionString.Substring(0, 10) + "...";
                            }
                        }
                    }

                    // Get service details just for location/tags
                    try
                    {
                        var service = apimManager.GetApiManagementService(resourceGroupName, serviceName);
                        if (service != null)
                        {
                            location = service.Location ?? string.Empty;
                            tags = service.Tags ?? new Dictionary<string, string>();
                        }
                    }
                    catch (Exception serviceEx)
                    {
                        _logger.LogWarning(serviceEx, "Failed to fetch APIM service details for logger {ResourceName}", resourceName);
                    }
                }
            }
            catch (Exception connEx)
            {
                // Any failure outside the inner service try, including the connection and the
                // logger fetch, is logged, and the page is returned with defaults.
                _logger.LogWarning(connEx, "Failed to fetch APIM logger details for {ResourceName}", resourceName);
            }

            // Computed after the try, so it reflects whatever ResourceId was read. With no
            // ResourceId, the link stays empty.
            if (!string.IsNullOrWhiteSpace(resourceId))
            {
                resourceLink = "https://portal.azure.com/#@/resource" + resourceId;
            }

            // Tags are sent as the raw dictionary here, while the certificate pages send a list of
            // {key, value} objects.
            return Task.FromResult<object>(new
            {
                ResourceName = resourceName,
                Description = description,
                LoggerType = loggerType,
                EventHubName = eventHubName,
                ConnectionString = connectionString,
                ConnectionStringMasked = connectionStringMasked,
                ResourceId = resourceId,
                IsBufferedChecked = isBuffered ? "checked" : string.Empty,
                IsBuffered = isBuffered ? "Yes" : "No",
                ResourceLink = resourceLink,
                ApiName = serviceName,
                ServiceType = "API Management Service - Logger",
                PortalLink = _portalLinkService.GetApiManagementPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroupName, serviceName) ?? string.Empty,
                SubscriptionTenantId = subscriptionSettings?.TenantId ?? string.Empty,
                ServiceName = serviceName,
                ResourceGroupName = resourceGroupName,
                SubscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscriptionSettings?.DisplayName, subscriptionSettings?.SubscriptionId),
                Location = location,
                Tags = tags
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting APIM Logger details view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the logger edit form. It matches the details page but defaults the type to
    /// "azureEventHub" and pulls the Event Hub namespace name out of the logger's ResourceId.
    /// </summary>
    public Task<object> GetLoggerEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting APIM Logger edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        try
        {
            var result = AgentHelper.ParseApplicationName(applicationName, _settings);
            var names = result.Item1;
            var subscriptionSettings = result.Item2;
            
            var subscriptionNameAndTenant = names.Length > 0 ? names[0] : string.Empty;
            var resourceGroupName = names.Length > 1 ? names[1] : string.Empty;
            var serviceName = names.Length > 2 ? names[2] : string.Empty;

            // Starts as "azureEventHub" so the form has a type even when the logger cannot be
            // read. A logger with a null type also falls back to it.
            string loggerType = "azureEventHub";
            string description = string.Empty;
            string eventHubName = string.Empty;
            string connectionString = string.Empty;
            string connectionStringMasked = string.Empty;
            string resourceId = string.Empty;
            bool isBuffered = true;
            string location = string.Empty;
            string namespaceName = string.Empty;
            Dictionary<string, string> tags = new();

            try
            {
                if (subscriptionSettings != null)
                {
                    var connection = _connectionFactory.CreateForSubscription(subscriptionSettings);
                    var apimManager = new ApiManagementServicesManager(connection, subscriptionSettings.SubscriptionId);

                    // Get logger details
                    var logger = apimManager.GetApiManagementServiceLogger(resourceGroupName, serviceName, resourceName);
                    if (logger?.Properties != null)
                    {
                        loggerType = logger.Properties.LoggerType ?? "azureEventHub";
                        description = logger.Properties.Description ?? string.Empty;
                        resourceId = logger.Properties.ResourceId ?? string.Empty;
                        isBuffered = logger.Properties.IsBuffered;

                        if (logger.Properties.Credentials != null)
                        {
                            logger.Properties.Credentials.TryGetValue("name", out var eventHub);
                            eventHubName = eventHub ?? string.Empty;
                            
                            logger.Properties.Credentials.TryGetValue("connectionString", out var connStr);
                            connectionString = connStr ?? string.Empty;
                            
                            if (connectionString.Length > 10)
                            {
                                connectionStringMasked = connectionString.Substring(0, 10) + "...";
                            }
                        }

                        // The namespace is the segment after "namespaces" (ignoring case). For
                        // example,
                        // ".../providers/Microsoft.EventHub/namespaces/ns1/eventhubs/hub1" gives
                        // "ns1". If "namespaces" is the last segment or is missing, the name stays
                        // empty.
                        if (!string.IsNullOrWhiteSpace(resourceId))
                        {
                            var idParts = resourceId.Split('/');
                            var nsIndex = Array.FindIndex(idParts, p => string.Equals(p, "namespaces", StringComparison.OrdinalIgnoreCase));
                            if (nsIndex >= 0 && nsIndex + 1 < idParts.Length)
                            {
                                namespaceName = idParts[nsIndex + 1];
                            }
                        }
                    }

                    // Get service details for location/tags
                    try
                    {
                        var service = apimManager.GetApiManagementService(resourceGroupName, serviceName);
                        if (service != null)
                        {
                            location = service.Location ?? string.Empty;
                            tags = service.Tags ?? new Dictionary<string, string>();
                        }
                    }
                    catch (Exception serviceEx)
                    {
                        _logger.LogWarning(serviceEx, "Failed to fetch APIM service details for logger edit {ResourceName}", resourceName);
                    }
                }
            }
            catch (Exception connEx)
            {
                _logger.LogWarning(connEx, "Failed to fetch APIM logger details for edit {ResourceName}", resourceName);
            }


            // IsBufferedString carries the checkbox attribute. Unlike the details page, no
            // "Yes"/"No" text or resource link is included.
            return Task.FromResult<object>(new
            {
                ResourceName = resourceName,
                Description = description,
                LoggerType = loggerType,
                EventHubName = eventHubName,
                ConnectionString = connectionString,
                ConnectionStringMasked = connectionStringMasked,
                ResourceId = resourceId,
                IsBufferedString = isBuffered ? "checked" : string.Empty,
                NamespaceName = namespaceName,
                ServiceType = "API Management Service - Logger",
                PortalLink = _portalLinkService.GetApiManagementPortalUrl(subscriptionSettings?.SubscriptionId, resourceGroupName, serviceName) ?? string.Empty,
                ServiceName = serviceName,
                SubscriptionTenantId = subscriptionSettings?.TenantId ?? string.Empty,
                ResourceGroupName = resourceGroupName,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscriptionSettings?.DisplayName, subscriptionSettings?.SubscriptionId),
                SubscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty,
                Location = location,
                Tags = tags
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting APIM Logger edit view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Builds the form for creating a logger on the APIM service named by resourceName. Unlike the
    /// other builders, it throws when the subscription cannot be found, and it makes its Azure
    /// calls without inner catches, so any failure is logged and rethrown.
    /// </summary>
    public Task<object> GetCreateLoggerViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting Create Logger view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);
        try
        {
            var result = AgentHelper.ParseApplicationName(applicationName, _settings);
            var names = result.Item1;
            var subscriptionSettings = result.Item2;
            
            var subscriptionNameAndTenant = names.Length > 0 ? names[0] : string.Empty;
            var resourceGroupName = names.Length > 1 ? names[1] : string.Empty;

            // The exception message names the subscription label from the application name, which
            // is the part that failed to match.
            if (subscriptionSettings == null)
            {
                throw new InvalidOperationException($"Could not find subscription with display name '{subscriptionNameAndTenant}'. Application: '{applicationName}'");
            }

            var connection = _connectionFactory.CreateForSubscription(subscriptionSettings);
            var apimManager = new ApiManagementServicesManager(connection, subscriptionSettings.SubscriptionId);

            // Get service properties
            var service = apimManager.GetApiManagementService(resourceGroupName, resourceName);
            // A missing service gives an empty tag dictionary and empty location, endpoint and
            // tier instead of an exception.
            Dictionary<string, string> serviceTags = service?.Tags ?? new Dictionary<string, string>();
            
            // The raw location code is turned into a display name through AzureLocationHelper,
            // which gets its own copy of the factory and logger.
            string location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscriptionSettings, service?.Location ?? string.Empty);
            string endpoint = service?.Properties?.GatewayUrl ?? string.Empty;
            string pricingTier = service?.SKU?.Name ?? string.Empty;

            // SubscriptionDisplayName uses the configured display name directly, not the
            // display-name cache used elsewhere. The type defaults to "azureEventHub" to match
            // SaveLoggerConfigAsync.
            return Task.FromResult<object>(new
            {
                PortalLink = _portalLinkService.GetApiManagementPortalUrl(subscriptionSettings.SubscriptionId, resourceGroupName, resourceName) ?? string.Empty,
                ServiceType = "API Management Service - Logger",
                ResourceName = resourceName,
                SubscriptionTenantId = subscriptionSettings.TenantId,
                ResourceGroupName = resourceGroupName,
                SubscriptionDisplayName = subscriptionSettings.DisplayName,
                SubscriptionId = subscriptionSettings.SubscriptionId,
                LoggerType = "azureEventHub", // Default
                Location = location,
                EndpointIP = endpoint,
                PricingTier = pricingTier,
                Tags = serviceTags
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Create Logger view model for {ResourceName}", resourceName);
            throw;
        }
    }

    /// <summary>
    /// Used by InvokeApiAsync. Finds a subscription by its id through AgentHelper and returns null
    /// when there is none.
    /// </summary>
    private SubscriptionSettings? FindSubscription(string subscriptionId)
    {
        return AgentHelper.GetSubscriptionById(subscriptionId, _settings);
    }

    /// <summary>
    /// Finds a subscription by display name through AgentHelper.GetSubscription.
    /// </summary>
    private SubscriptionSettings? FindSubscriptionByDisplayName(string subscriptionDisplayName)
    {
        return AgentHelper.GetSubscription(subscriptionDisplayName, _settings);
    }

    /// <summary>
    /// Matches states ignoring case, because the value is upper-cased first. For example,
    /// "Succeeded" gives the green check and "Updating" the spinner. Null, empty or unknown states
    /// get the muted question mark.
    /// </summary>
    private static string MapStateIcon(string? state)
    {
        return state?.ToUpperInvariant() switch
        {
            "SUCCEEDED" or "ACTIVE" => "fa-check-circle text-success",
            "CREATING" or "UPDATING" or "ACTIVATING" => "fa-spinner fa-spin text-info",
            "FAILED" or "STOPPED" => "fa-times-circle text-danger",
            "SUSPENDED" => "fa-pause-circle text-warning",
            "DELETING" or "TERMINATING" => "fa-trash text-warning",
            _ => "fa-question-circle text-muted"
        };
    }

    /// <summary>
    /// Gets the API id from a resource name that may end with a parenthesized id. Blank input gives
    /// an empty string, and a name without parentheses is returned unchanged.
    /// </summary>
    private static string ExtractApiNameFromResourceName(string resourceName)
    {
        if (string.IsNullOrWhiteSpace(resourceName))
            return string.Empty;

        // Takes the last "(...)" group that has no "(" after it. For example, "Orders API
        // (orders-v2)" gives "orders-v2", and "A (x) (y)" gives "y". An empty pair such as "Orders
        // ()" matches and gives an empty string, not the whole name.
        var match = Regex.Match(resourceName, @"\(([^)]*)\)[^(]*$");
        return match.Success && match.Groups.Count > 1
            ? match.Groups[1].Value
            : resourceName;
    }

    /// <summary>
    /// Turns an operation's template parameters into text for the test page. A null or empty list
    /// gives "[]", and any other list is serialized with Newtonsoft.
    /// </summary>
    private static string SerializeTemplateParameters(List<ParameterContract>? templateParameters)
    {
        if (templateParameters == null || templateParameters.Count == 0)
        {
            return "[]";
        }

        var serializerSettings = new JsonSerializerSettings
        {
            StringEscapeHandling = StringEscapeHandling.EscapeHtml
        };

        var sb = new System.Text.StringBuilder();
        using (var sw = new StringWriter(sb))
        using (JsonTextWriter writer = new(sw) { QuoteChar = '\'' })
        {
            // Serializes into the StringBuilder through the writer. The text is read inside the
            // using block, after Serialize has written the whole list.
            var serializer = Newtonsoft.Json.JsonSerializer.Create(serializerSettings);
            serializer.Serialize(writer, templateParameters);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Lets the invoke payload bind even when its JSON property names differ in case from
    /// InvokeApiRequestData, for example "fullRequestUrl" against FullRequestUrl.
    /// </summary>
    private static readonly JsonSerializerOptions s_invokeJsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>Invokes an API Management API through <see cref="ApiManagementServicesManager"/>.</summary>
    public async Task<object> InvokeApiAsync(string resourceName, string serviceName, string subscriptionId, string resourceGroupName, string invokeJson, CancellationToken cancellationToken = default)
    {
        // Runs a caller-described request against the API's gateway and returns output, status,
        // headers and elapsed time as an anonymous object. A missing subscription, bad JSON, a URL
        // outside the gateway, an unknown HTTP method or a missing APIM subscription all throw.
        // They are logged and rethrown, not folded into the result.
        _logger.LogInformation("Invoking API '{ResourceName}' on APIM service '{ServiceName}' (subscription: {SubscriptionId}, resourceGroup: {ResourceGroup})", resourceName, serviceName, subscriptionId, resourceGroupName);
        // Timing starts before the subscription lookup, so Elapsed covers setup, the secret
        // lookups and the call itself, not only the HTTP round trip.
        var stopwatch = Stopwatch.StartNew();
        Dictionary<string, string> responseHeaders = new();
        var outputJson = string.Empty;
        // If invokeJson is blank or deserializes to null, nothing is sent, and the result is 200
        // OK with empty output and no headers.
        HttpStatusCode statusCode = HttpStatusCode.OK;

        try
        {
            var subscription = FindSubscription(subscriptionId);
            if (subscription is null)
            {
                throw new InvalidOperationException($"There is a problem to match a monitoring configuration using subscription id '{subscriptionId}'.");
            }

            var apiName = ExtractApiNameFromResourceName(resourceName);
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var apimManager = new ApiManagementServicesManager(connection, subscription.SubscriptionId);

            if (!string.IsNullOrWhiteSpace(invokeJson))
            {
                // Invalid JSON throws JsonException, which reaches the catch below and is
                // rethrown. A payload of exactly "null" deserializes to null and skips the call.
                var invokeRequest = System.Text.Json.JsonSerializer.Deserialize<InvokeApiRequestData>(invokeJson, s_invokeJsonOptions);
                if (invokeRequest is not null)
                {
                    var response = InvokeApiInternal(apimManager, invokeRequest, resourceGroupName, serviceName, apiName);

                    responseHeaders = response?.Headers ?? new Dictionary<string, string>();

                    // Only 200 counts as a plain success and returns the body as is. Any other
                    // code, including 201 or 204, goes to the branch that adds a status prefix.
                    if (response != null && response.StatusCode == HttpStatusCode.OK)
                    {
                        statusCode = response.StatusCode;
                        outputJson = response.Body ?? string.Empty;
                    }
                    else
                    {
                        // A missing response is reported as 400. Otherwise the real status is
                        // kept. For example, a 404 with body "x" gives the output "Response:
                        // NotFound." followed by a newline and "x".
                        statusCode = response?.StatusCode ?? HttpStatusCode.BadRequest;
                        outputJson = response != null ? $"Response: {response.StatusCode}. {Environment.NewLine}{response.Body}" : "No response received from the Azure API Management service.";
                        if (response?.Exception != null)
                        {
                            _logger.LogError(response.Exception, "Exception thrown while trying to invoke Api: '{ResourceName}'", resourceName);
                        }
                    }
                }
            }

            // Stopped before building the result, so the elapsed time does not include serializing
            // the headers.
            stopwatch.Stop();
            return BuildInvokeResult(outputJson, statusCode, responseHeaders, stopwatch.Elapsed.TotalMilliseconds);
        }
        catch (Exception ex)
        {
            // The stopwatch is still running whenever an exception was thrown before the Stop
            // above. It is stopped for tidiness only, since the exception is rethrown without a
            // result.
            if (stopwatch.IsRunning)
            {
                stopwatch.Stop();
            }

            _logger.LogError(ex, "There is a problem invoking the API for Resource: '{ResourceName}' on Service: '{ServiceName}'", resourceName, serviceName);
            throw;
        }
    }

    /// <summary>
    /// Prepares and sends one gateway request. It fills the URL placeholders, checks the final URL
    /// against the gateway host, parses the method, merges the caller's headers, picks an APIM
    /// subscription (Master, or the first active subscription of the named product), reads its
    /// primary key, and sends through the manager.
    /// </summary>
    private static Gallerel.Libraries.Api.ApiResponse InvokeApiInternal(ApiManagementServicesManager manager, InvokeApiRequestData invokeRequest, string resourceGroupName, string serviceName, string apiName)
    {
        // The placeholder names are read from the unfilled URL and passed on, so
        // ApplyTemplateParameters does not scan the URL a second time.
        List<string> pathParams = GetPathParamsNamesFromUrl(invokeRequest.FullRequestUrl);
        var fullUrl = ApplyTemplateParameters(invokeRequest.FullRequestUrl ?? string.Empty, invokeRequest.TemplateParameters, pathParams);
        // Checked after the placeholders are filled, so parameter values that change the host or
        // scheme are caught before any secret is read or any request is sent.
        EnsureGatewayUrl(fullUrl, serviceName);
        // A blank method means GET. Names match ignoring case ("post" gives POST). A name that is
        // not in ApiRequestMethod makes Enum.Parse throw, which ends the invoke.
        var methodParam = string.IsNullOrWhiteSpace(invokeRequest.HttpMethod)
            ? ApiRequestMethod.GET
            : (ApiRequestMethod)Enum.Parse(typeof(ApiRequestMethod), invokeRequest.HttpMethod, ignoreCase: true);

        // The dictionary ignores case, so caller headers that differ only in case collapse to one
        // (the last wins). Headers with a blank name are dropped.
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (invokeRequest.Headers != null)
        {
            foreach (var header in invokeRequest.Headers)
            {
                if (!string.IsNullOrWhiteSpace(header.Name))
                {
                    headers[header.Name] = header.Value ?? string.Empty;
                }
            }
        }

        string? subscriptionName;

        // With no product named, the service's built-in "Master" subscription is used. It is found
        // by name ignoring case, and its absence throws.
        if (string.IsNullOrEmpty(invokeRequest.ApiProductName))
        {
            var masterSubscription = manager.GetAPIManagementserviceSubscriptions(resourceGroupName, serviceName)
                ?.FirstOrDefault(s => string.Equals(s.Name, "Master", StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("Failed to get Default API management service subscriptions (Master subscription) for " + apiName + ". API Management service: " + serviceName);
            subscriptionName = masterSubscription.Name;
        }
        else
        {
            // With a product named, the first of its subscriptions whose state is "Active"
            // (ignoring case) is used. If there is none, or the list is null, the call throws.
            var productSubscription = manager.ProductSubscriptions(resourceGroupName, serviceName, invokeRequest.ApiProductName)
                ?.FirstOrDefault(s => string.Equals(s.Properties?.State, "Active", StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("Failed to get API product subscription in active state for " + apiName + ". API Management service: " + serviceName);
            subscriptionName = productSubscription.Name;
        }

        // The key comes from the chosen subscription's secrets, and a null secrets result throws.
        // A null primary key is sent as an empty header value.
        var apimSubscription = manager.SubscriptionSecrets(resourceGroupName, serviceName, subscriptionName) ?? throw new InvalidOperationException("Failed to get API subscription Secrets for " + apiName + ". API Management service: " + serviceName);
        // Set after the caller's headers, so these three always replace any "Host",
        // "Ocp-Apim-Subscription-Key" or "Ocp-Apim-Trace" the caller sent, in any casing.
        headers["Host"] = serviceName + ".azure-api.net";
        headers["Ocp-Apim-Subscription-Key"] = apimSubscription.PrimaryKey ?? string.Empty;
        headers["Ocp-Apim-Trace"] = "true";

        var jsonBody = invokeRequest.Body ?? string.Empty;
        var queryParams = ToQueryParamCollection(invokeRequest.QueryParameter);

        // The body is sent as given, or empty when missing. The query items collected from the
        // request go along as a separate collection.
        return manager.InvokeApi(fullUrl, jsonBody, methodParam, headers, queryParams);
    }

    private static void EnsureGatewayUrl(string fullUrl, string serviceName)
    {
        var expectedHost = serviceName + ".azure-api.net";
        if (!Uri.TryCreate(fullUrl, UriKind.Absolute, out var uri)
            || !string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
            || !string.Equals(uri.Host, expectedHost, StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("The request URL must target the API Management gateway '" + expectedHost + "'.");
        }
    }
    /// <summary>
    /// Fills each placeholder with the matching template parameter's DefaultValue. An empty URL
    /// gives an empty string. A placeholder with no matching parameter stays in the URL as written,
    /// and a matched parameter with a null value is replaced with nothing.
    /// </summary>
    private static string ApplyTemplateParameters(string fullRequestUrl, List<InvokeApiTemplateParameter>? templateParameters, List<string>? pathParams = null)
    {
        if (string.IsNullOrEmpty(fullRequestUrl))
        {
            return string.Empty;
        }

        var parameters = pathParams ?? GetPathParamsNamesFromUrl(fullRequestUrl);
        var url = fullRequestUrl;

        foreach (var name in parameters)
        {
            // Parameter names match placeholders ignoring case, and the first match wins. For
            // example, a parameter "ID" with value "7" turns "/orders/{id}" into "/orders/7".
            var parameter = templateParameters?.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
            if (parameter is not null)
            {
                url = url.Replace("{" + name + "}", parameter.DefaultValue ?? string.Empty);
            }
        }

        return url;
    }

    /// <summary>
    /// Collects the text inside each pair of braces in the URL, in order, with surrounding spaces
    /// trimmed. A blank URL gives an empty list.
    /// </summary>
    private static List<string> GetPathParamsNamesFromUrl(string? fullRequestUrl)
    {
        List<string> paramsNamesToReposition = new();
        if (string.IsNullOrWhiteSpace(fullRequestUrl))
        {
            return paramsNamesToReposition;
        }

        // The lazy match stops at the first closing brace. For example,
        // ".../{orderId}/items/{itemId}" gives ["orderId", "itemId"]. A name repeated in the URL
        // appears twice, but the first Replace already handles every occurrence.
        var parameters = Regex.Matches(fullRequestUrl, @"(?<=\{)(.*?)(?=\})");
        foreach (Match match in parameters)
        {
            paramsNamesToReposition.Add(match.Value.Trim());
        }

        return paramsNamesToReposition;
    }

    /// <summary>
    /// Turns the request's query items into a QueryParamCollection. Items with a blank name are
    /// skipped, a null value becomes empty, and a null list gives an empty collection.
    /// </summary>
    private static QueryParamCollection ToQueryParamCollection(List<InvokeApiQueryParameter>? items)
    {
        var queryParams = new QueryParamCollection();
        if (items is null)
        {
            return queryParams;
        }

        foreach (var paramItem in items)
        {
            if (!string.IsNullOrWhiteSpace(paramItem.Name))
            {
                queryParams.Add(paramItem.Name, paramItem.Value ?? string.Empty);
            }
        }

        return queryParams;
    }

    /// <summary>
    /// Shapes the invoke result for the caller. Status joins the code and the enum name (for
    /// example "200 OK" or "404 NotFound"), Headers is a JSON string of the response headers, and
    /// Elapsed is rounded to whole milliseconds, so 152.6 gives 153.
    /// </summary>
    private static object BuildInvokeResult(string output, HttpStatusCode statusCode, Dictionary<string, string>? headers, double elapsedMs)
    {
        var headersJson = System.Text.Json.JsonSerializer.Serialize(headers ?? new Dictionary<string, string>());
        return new
        {
            Output = output ?? string.Empty,
            Status = $"{(int)statusCode} {statusCode}",
            HttpStatusCode = (int)statusCode,
            Headers = headersJson,
            Elapsed = (long)Math.Round(elapsedMs)
        };
    }
}
