using System.Text.Json;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.Functions;
using Gallerel.Libraries.Api.Requests;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ApplicationInsights.Query.Response;

using AppInsightsComponent = Gallerel.Libraries.Azure.Models.ApplicationInsights.Components.Component;

namespace Gallerel.Agent.Azure.Services.Actions;

public class FunctionActionService : IFunctionActionService
{
    private readonly ILogger<FunctionActionService> _logger;
    private readonly IAzureApiConnectionFactory _connectionFactory;
    /// <summary>
    /// Read through CurrentValue at the start of each call, so every method sees the latest
    /// reloaded agent settings. The settings-editing methods change that same object in place and
    /// then hand it to the save service.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    /// <summary>
    /// Turns a subscription's configured display name and id into the SubscriptionName shown by
    /// every view model.
    /// </summary>
    private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
    /// <summary>
    /// Builds portal links for the function and for its app. A null link becomes an empty string in
    /// every view model, so templates never receive null for these members.
    /// </summary>
    private readonly IAzurePortalLinkService _portalLinkService;
    /// <summary>
    /// Persists the whole agent settings object after ClearFailedExecutionsAsync or
    /// SaveSpecificAsync has changed a per-function entry. It is the only component in this class
    /// that writes settings.
    /// </summary>
    private readonly Gallerel.Libraries.SettingsProtection.ISaveProtectedSettingsService _saveProtectedSettingsService;

    /// <summary>
    /// Stores the injected services as given. No connection is created and no settings are read
    /// until a method runs.
    /// </summary>
    public FunctionActionService(
        ILogger<FunctionActionService> logger,
        IAzureApiConnectionFactory connectionFactory,
        IOptionsMonitor<AgentSettingsModel> settings,
        ISubscriptionDisplayNameCache subscriptionDisplayNameCache,
        IAzurePortalLinkService portalLinkService,
        Gallerel.Libraries.SettingsProtection.ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        _logger = logger;
        _connectionFactory = connectionFactory;
        _settings = settings;
        _subscriptionDisplayNameCache = subscriptionDisplayNameCache;
        _portalLinkService = portalLinkService;
        _saveProtectedSettingsService = saveProtectedSettingsService;
    }

    // ==================== Action Methods ====================

    public Task<FunctionActionResult> RunAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        string? requestBody = null,
        CancellationToken cancellationToken = default)
    {
        // Logs before validating, so even a call rejected for a blank argument leaves a log entry
        // showing what was passed.
        _logger.LogInformation(
            "Running Function '{FunctionName}' in Function App '{FunctionAppName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            functionName, functionAppName, subscriptionId, resourceGroupName);

        // The arguments are checked in a fixed order and only the first blank one is reported. For
        // example, a blank function name together with a blank subscription id yields only the
        // function-name failure. All checks run before the try block, so no connection is ever
        // opened for invalid input.
        if (string.IsNullOrWhiteSpace(functionName))
        {
            // Failures are returned as already completed tasks. Nothing in this method awaits, so
            // the whole call runs synchronously on the caller's thread, including the HTTP call to
            // the function.
            return Task.FromResult(FunctionActionResult.Failed("Function name is required",
                "The functionName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(functionAppName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Function App name is required",
                "The functionAppName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(FunctionActionResult.Failed("Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Resource group name is required", "The resourceGroupName parameter cannot be null or empty."));
        }

        try
        {
            // Get the subscription settings to create connection
            var subscription = FindSubscription(subscriptionId);
            // A subscription id that is not in the agent configuration is reported as an ordinary
            // failure rather than an exception, and no connection is attempted for it.
            if (subscription == null)
            {
                return Task.FromResult(FunctionActionResult.Failed($"Subscription '{subscriptionId}' not found in configured subscriptions", null));
            }

            // Each call builds a fresh connection and manager for the subscription. Nothing is
            // cached between calls, so configuration changes take effect on the next request.
            var connection = _connectionFactory.CreateForSubscription(subscription);
            // The resource group is bound into the manager here, so every manager call below
            // addresses the named app inside that group only.
            var manager = new WebSitesManager(connection, subscriptionId, resourceGroupName);

            // Get the function to obtain its invoke URL
            var function = manager.GetFunction(functionAppName, functionName);
            // The function is fetched only to read its invoke URL template. A null result means no
            // function of that name exists in the app, or the lookup returned nothing.
            if (function == null)
            {
                return Task.FromResult(FunctionActionResult.Failed($"Function '{functionName}' not found in Function App '{functionAppName}'", null));
            }

            // The invoke URL template from the function properties
            var invokeUrl = function.Properties?.InvokeUrlTemplate;

            // Without an invoke URL template there is nothing to call over HTTP. The method stops
            // with a failure instead of handing an empty URL to the manager.
            if (string.IsNullOrWhiteSpace(invokeUrl))
            {
                return Task.FromResult(FunctionActionResult.Failed(
                    $"Function '{functionName}' does not have an invoke URL template", null));
            }

            // Call the function via HTTP POST using the invoke URL template
            var result = manager.InvokeFunction(
                functionAppName,
                functionName,
                invokeUrl,
                requestBody ?? string.Empty,
                ApiRequestMethod.POST,
                new Dictionary<string, string>(),
                null);

            // Whatever status code the invocation returns, this path reports Succeeded. The
            // numeric code appears only in the message text, so a 500 response produces a success
            // whose message reads HTTP 500.
            return Task.FromResult(FunctionActionResult.Succeeded(
                $"Function '{functionName}' executed successfully (HTTP {(int)result.StatusCode})"));
        }
        catch (Exception ex)
        {
            // Exceptions from the lookup, the connection or the HTTP call all land here. They
            // become a failed result that carries the exception message, so callers never see them
            // thrown.
            _logger.LogError(ex, "Error running Function '{FunctionName}' in Function App '{FunctionAppName}'", functionName, functionAppName);

            return Task.FromResult(FunctionActionResult.Failed($"Error running function '{functionName}'", ex.Message));
        }
    }

    public Task<FunctionActionResult> EnableAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Enabling Function '{FunctionName}' in Function App '{FunctionAppName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            functionName, functionAppName, subscriptionId, resourceGroupName);

        if (string.IsNullOrWhiteSpace(functionName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Function name is required", "The functionName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(functionAppName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Function App name is required", "The functionAppName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(FunctionActionResult.Failed("Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Resource group name is required", "The resourceGroupName parameter cannot be null or empty."));
        }

        try
        {
            // Get the subscription settings to create connection
            var subscription = FindSubscription(subscriptionId);
            if (subscription == null)
            {
                return Task.FromResult(FunctionActionResult.Failed($"Subscription '{subscriptionId}' not found in configured subscriptions", null));
            }

            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscriptionId, resourceGroupName);

            // Call the Azure Resource Manager API to enable the function
            bool result = manager.EnableFunction(functionAppName, functionName);

            // EnableFunction reports its outcome as a bool. False becomes a failure with no detail
            // text, which sets it apart from the exception path below, where the exception message
            // fills the detail.
            return result
                ? Task.FromResult(FunctionActionResult.Succeeded($"Function '{functionName}' has been enabled successfully"))
                : Task.FromResult(FunctionActionResult.Failed($"Failed to enable function '{functionName}'", null));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error enabling Function '{FunctionName}' in Function App '{FunctionAppName}'", functionName, functionAppName);

            return Task.FromResult(FunctionActionResult.Failed($"Error enabling function '{functionName}'", ex.Message));
        }
    }

    public Task<FunctionActionResult> DisableAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Disabling Function '{FunctionName}' in Function App '{FunctionAppName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            functionName, functionAppName, subscriptionId, resourceGroupName);

        if (string.IsNullOrWhiteSpace(functionName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Function name is required", "The functionName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(functionAppName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Function App name is required", "The functionAppName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(FunctionActionResult.Failed("Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Resource group name is required", "The resourceGroupName parameter cannot be null or empty."));
        }

        try
        {
            // Get the subscription settings to create connection
            var subscription = FindSubscription(subscriptionId);
            if (subscription == null)
            {
                return Task.FromResult(FunctionActionResult.Failed($"Subscription '{subscriptionId}' not found in configured subscriptions", null));
            }

            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscriptionId, resourceGroupName);

            // Call the Azure Resource Manager API to disable the function
            bool result = manager.DisableFunction(functionAppName, functionName);

            // Mirrors EnableAsync. A false return and a thrown exception are both failures, but
            // only the exception path fills in the detail text.
            return result
                ? Task.FromResult(FunctionActionResult.Succeeded($"Function '{functionName}' has been disabled successfully"))
                : Task.FromResult(FunctionActionResult.Failed($"Failed to disable function '{functionName}'", null));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error disabling Function '{FunctionName}' in Function App '{FunctionAppName}'", functionName, functionAppName);

            return Task.FromResult(FunctionActionResult.Failed($"Error disabling function '{functionName}'", ex.Message));
        }
    }

    public Task<FunctionActionResult> InvokeAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        string? inputPayload = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Invoking Function '{FunctionName}' in Function App '{FunctionAppName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            functionName, functionAppName, subscriptionId, resourceGroupName);

        if (string.IsNullOrWhiteSpace(functionName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Function name is required", "The functionName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(functionAppName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Function App name is required", "The functionAppName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(FunctionActionResult.Failed("Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Resource group name is required", "The resourceGroupName parameter cannot be null or empty."));
        }

        try
        {
            // Get the subscription settings to create connection
            var subscription = FindSubscription(subscriptionId);
            if (subscription == null)
            {
                return Task.FromResult(FunctionActionResult.Failed($"Subscription '{subscriptionId}' not found in configured subscriptions", null));
            }

            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscriptionId, resourceGroupName);

            // Get the function to obtain its invoke URL
            var function = manager.GetFunction(functionAppName, functionName);
            if (function == null)
            {
                return Task.FromResult(FunctionActionResult.Failed($"Function '{functionName}' not found in Function App '{functionAppName}'", null));
            }

            var invokeUrl = function.Properties?.InvokeUrlTemplate;

            if (string.IsNullOrWhiteSpace(invokeUrl))
            {
                return Task.FromResult(FunctionActionResult.Failed(
                    $"Function '{functionName}' does not have an invoke URL template", null));
            }

            // Get function keys for authentication headers
            var functionKeysDict = manager.GetFunctionKeys(functionAppName, functionName);
            // Keys are numbered in dictionary enumeration order, starting at 0. A null dictionary
            // gives an empty list; a function key named in the payload then finds no match, and no
            // key header is sent.
            var functionKeys = functionKeysDict?.Select((kvp, index) => new Models.Actions.FunctionKeyInfo
            {
                Index = index,
                Name = kvp.Key,
                Value = kvp.Value
            }).ToList() ?? [];

            // The payload may be a request object, a wrapper with a data member, or plain text.
            // ParseFunctionInvokeRequest normalises all three into one request shape before
            // anything is sent.
            var request = ParseFunctionInvokeRequest(inputPayload);
            // Unlike RunAsync, which always posts with empty headers, this path honours the
            // payload's method, headers, query parameters and selected key through the shared
            // InvokeFunction helper.
            var result = InvokeFunction(manager, functionAppName, functionName, invokeUrl, request, functionKeys);
            // The numeric status and the raw body are passed back separately, so the caller can
            // show the function's own response whatever its status.
            var statusCode = (int)result.StatusCode;
            var responseBody = result.Body;

            return Task.FromResult(FunctionActionResult.Succeeded(
                $"Function '{functionName}' invoked successfully (HTTP {statusCode})",
                responseBody: responseBody,
                statusCode: statusCode));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error invoking Function '{FunctionName}' in Function App '{FunctionAppName}'", functionName, functionAppName);

            return Task.FromResult(FunctionActionResult.Failed($"Error invoking function '{functionName}'", ex.Message));
        }
    }

    /// <summary>
    /// Declared async because the settings save is awaited. The validation results are returned
    /// directly and wrapped into the task automatically.
    /// </summary>
    public async Task<FunctionActionResult> ClearFailedExecutionsAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Clearing failed executions for Function '{FunctionName}' in Function App '{FunctionAppName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            functionName, functionAppName, subscriptionId, resourceGroupName);

        if (string.IsNullOrWhiteSpace(functionName))
        {
            return FunctionActionResult.Failed("Function name is required", "The functionName parameter cannot be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(functionAppName))
        {
            return FunctionActionResult.Failed("Function App name is required", "The functionAppName parameter cannot be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return FunctionActionResult.Failed("Subscription ID is required", "The subscriptionId parameter cannot be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return FunctionActionResult.Failed("Resource group name is required", "The resourceGroupName parameter cannot be null or empty.");
        }

        try
        {
            // The settings object is captured before the subscription lookup. The subscription
            // found is then edited in place, and this captured object is what gets saved, so the
            // edit persists only if that subscription belongs to this same settings instance.
            var settings = _settings.CurrentValue;
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);

            if (subscription == null)
            {
                return FunctionActionResult.Failed($"Subscription '{subscriptionId}' not found in configuration", null);
            }

            // Ensure functions configuration exists
            subscription.Functions ??= new FunctionConfiguration();

            // Find or create the specific function configuration
            var specificFunction = subscription.Functions.SpecificFunctions
                .FirstOrDefault(sf =>
                    string.Equals(sf.Name, functionName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.ResourceGroupName, resourceGroupName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.WebSite, functionAppName, StringComparison.OrdinalIgnoreCase));

            // Entries are matched on function name, resource group and site, all ignoring case.
            // When none matches, a new entry holding just those three values is appended, so a
            // clear time can be recorded for a function that had no settings before. If several
            // entries match, only the first is changed.
            if (specificFunction == null)
            {
                specificFunction = new SpecificFunctionConfiguration
                {
                    Name = functionName,
                    WebSite = functionAppName,
                    ResourceGroupName = resourceGroupName
                };
                subscription.Functions.SpecificFunctions.Add(specificFunction);
            }

            // Set the clear date time to now (UTC) - this will be used to filter out older failed executions
            specificFunction.ClearDateTimeUTC = DateTime.UtcNow;

            // Save the settings
            await _saveProtectedSettingsService.SaveAsync(settings);

            // The logged value is the UTC time just stored on the entry, read back after the save
            // has completed.
            _logger.LogInformation(
                "Clear datetime set to {ClearDateTime} for function '{FunctionName}' in Function App '{FunctionAppName}'",
                specificFunction.ClearDateTimeUTC, functionName, functionAppName);

            return FunctionActionResult.Succeeded(
                $"Failed executions for function '{functionName}' have been cleared");
        }
        catch (Exception ex)
        {
            // A failing save also lands here. By then the in-memory entry already carries the new
            // clear time, and the returned failure carries the exception message.
            _logger.LogError(ex, "Failed to clear failed executions for Function '{FunctionName}' in Function App '{FunctionAppName}'", functionName, functionAppName);
            return FunctionActionResult.Failed($"Failed to clear failed executions for function '{functionName}'", ex.Message);
        }
    }

    public Task<FunctionActionResult> DeleteKeyAsync(string functionName,
                                                      string functionAppName,
                                                      string subscriptionId,
                                                      string resourceGroupName,
                                                      string keyName,
                                                      CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Deleting key '{KeyName}' for Function '{FunctionName}' in Function App '{FunctionAppName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            keyName, functionName, functionAppName, subscriptionId, resourceGroupName);

        if (string.IsNullOrWhiteSpace(functionName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Function name is required", "The functionName parameter cannot be null or empty."));
        }

        // The checks here cover the function name and the key name only. The app name,
        // subscription id and resource group are passed on as given to the lookup and the manager.
        if (string.IsNullOrWhiteSpace(keyName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Key name is required", "The keyName parameter cannot be null or empty."));
        }

        try
        {
            var subscription = FindSubscription(subscriptionId);
            if (subscription == null)
            {
                return Task.FromResult(FunctionActionResult.Failed($"Subscription '{subscriptionId}' not found in configured subscriptions", null));
            }

            var connection = _connectionFactory.CreateForSubscription(subscription);
            // The null-forgiving operator only silences nullable analysis. It has no effect at run
            // time.
            var manager = new WebSitesManager(connection, subscriptionId, resourceGroupName!);

            // A false return from the manager becomes a failure without detail, while an exception
            // becomes a failure that carries its message.
            bool result = manager.DeleteFunctionKey(functionAppName, functionName, keyName);

            return result
                ? Task.FromResult(FunctionActionResult.Succeeded($"Key '{keyName}' has been deleted successfully"))
                : Task.FromResult(FunctionActionResult.Failed($"Failed to delete key '{keyName}' for function '{functionName}'", null));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting key '{KeyName}' for Function '{FunctionName}'", keyName, functionName);

            return Task.FromResult(FunctionActionResult.Failed($"Error deleting key '{keyName}'", ex.Message));
        }
    }

    public Task<FunctionActionResult> RenewKeyAsync(string functionName,
                                                     string functionAppName,
                                                     string subscriptionId,
                                                     string resourceGroupName,
                                                     string keyName,
                                                     string? keyValue = null,
                                                     CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Renewing key '{KeyName}' for Function '{FunctionName}' in Function App '{FunctionAppName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            keyName, functionName, functionAppName, subscriptionId, resourceGroupName);

        if (string.IsNullOrWhiteSpace(functionName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Function name is required", "The functionName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(keyName))
        {
            return Task.FromResult(FunctionActionResult.Failed("Key name is required", "The keyName parameter cannot be null or empty."));
        }

        try
        {
            var subscription = FindSubscription(subscriptionId);
            if (subscription == null)
            {
                return Task.FromResult(FunctionActionResult.Failed($"Subscription '{subscriptionId}' not found in configured subscriptions", null));
            }

            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscriptionId, resourceGroupName!);

            // A blank or whitespace-only key value is passed as null, and any other value is
            // passed as given, so whitespace is never sent as a key value. What the manager does
            // with null is decided there.
            var result = string.IsNullOrWhiteSpace(keyValue)
                ? manager.CreateOrUpdateFunctionKey(functionAppName, functionName, keyName, null)
                : manager.CreateOrUpdateFunctionKey(functionAppName, functionName, keyName, keyValue);

            // The value returned by the manager is not examined. Reaching this line without an
            // exception is what counts as a successful renewal.
            return Task.FromResult(FunctionActionResult.Succeeded($"Key '{keyName}' has been renewed successfully"));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error renewing key '{KeyName}' for Function '{FunctionName}'", keyName, functionName);

            return Task.FromResult(FunctionActionResult.Failed($"Error renewing key '{keyName}'", ex.Message));
        }
    }

    public async Task<FunctionActionResult> SaveSpecificAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        string? lookbackTimeSpan = null,
        DateTime? clearDateTimeUtc = null,
        bool? useGlobalThresholds = null,
        int? maxExecutionCountWarning = null,
        int? maxExecutionCountError = null,
        int? minExecutionCountWarning = null,
        int? minExecutionCountError = null,
        int? durationWarning = null,
        int? durationError = null,
        string? description = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Saving specific settings for Function '{FunctionName}' in Function App '{FunctionAppName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            functionName, functionAppName, subscriptionId, resourceGroupName);

        // The function and app names are validated here. The subscription id is checked by the
        // configuration lookup below, and the resource group is used as given when matching
        // entries.
        if (string.IsNullOrWhiteSpace(functionName))
        {
            return FunctionActionResult.Failed("Function name is required", "The functionName parameter cannot be null or empty.");
        }

        if (string.IsNullOrWhiteSpace(functionAppName))
        {
            return FunctionActionResult.Failed("Function App name is required", "The functionAppName parameter cannot be null or empty.");
        }

        try
        {
            // As in ClearFailedExecutionsAsync, the settings object captured here is the one saved
            // after the matched subscription's entry has been changed in place.
            var settings = _settings.CurrentValue;
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);

            if (subscription == null)
            {
                return FunctionActionResult.Failed($"Subscription '{subscriptionId}' not found in configuration", null);
            }

            // Ensure functions configuration exists
            subscription.Functions ??= new FunctionConfiguration();

            // Find or create the specific function configuration
            var specificFunction = subscription.Functions.SpecificFunctions
                .FirstOrDefault(sf =>
                    string.Equals(sf.Name, functionName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.ResourceGroupName, resourceGroupName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.WebSite, functionAppName, StringComparison.OrdinalIgnoreCase));

            // Matching and creation work as in ClearFailedExecutionsAsync: name, resource group
            // and site are compared ignoring case, and a new entry is appended when none exists.
            if (specificFunction == null)
            {
                specificFunction = new SpecificFunctionConfiguration
                {
                    Name = functionName,
                    WebSite = functionAppName,
                    ResourceGroupName = resourceGroupName
                };
                subscription.Functions.SpecificFunctions.Add(specificFunction);
            }

            // Update lookback time span
            if (!string.IsNullOrWhiteSpace(lookbackTimeSpan) &&
                Enum.TryParse<Settings.Enums.LookbackTimeSpan>(lookbackTimeSpan, true, out var parsedLookback))
            {
                // Enum.TryParse ignores case here and also accepts numeric strings, even ones that
                // match no named member. A string that parses to nothing leaves the stored
                // lookback unchanged rather than failing the save.
                specificFunction.LookbackTimeSpan = parsedLookback;
            }

            // Update clear date time
            if (clearDateTimeUtc.HasValue)
            {
                // Each nullable argument acts as an optional patch: null keeps the stored value
                // and any value overwrites it. A caller can therefore update one threshold without
                // resending the others.
                specificFunction.ClearDateTimeUTC = clearDateTimeUtc.Value;
            }

            if (useGlobalThresholds.HasValue)
            {
                specificFunction.UseGlobalThresholds = useGlobalThresholds.Value;
            }

            if (maxExecutionCountWarning.HasValue)
            {
                specificFunction.MaxExecutionCountWarning = maxExecutionCountWarning.Value;
            }

            if (maxExecutionCountError.HasValue)
            {
                specificFunction.MaxExecutionCountError = maxExecutionCountError.Value;
            }

            if (minExecutionCountWarning.HasValue)
            {
                specificFunction.MinExecutionCountWarning = minExecutionCountWarning.Value;
            }

            if (minExecutionCountError.HasValue)
            {
                specificFunction.MinExecutionCountError = minExecutionCountError.Value;
            }

            if (durationWarning.HasValue)
            {
                specificFunction.DurationWarning = durationWarning.Value;
            }

            if (durationError.HasValue)
            {
                specificFunction.DurationError = durationError.Value;
            }

            // Description is tested with is not null rather than for blankness. Passing an empty
            // string clears a stored description, while passing null keeps it.
            if (description is not null)
            {
                specificFunction.Description = description;
            }

            // Save the settings
            await _saveProtectedSettingsService.SaveAsync(settings);

            _logger.LogInformation(
                "Specific settings saved for function '{FunctionName}' in Function App '{FunctionAppName}'",
                functionName, functionAppName);

            return FunctionActionResult.Succeeded(
                $"Settings for function '{functionName}' have been saved successfully");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to save specific settings for Function '{FunctionName}' in Function App '{FunctionAppName}'", functionName, functionAppName);
            return FunctionActionResult.Failed($"Failed to save settings for function '{functionName}'", ex.Message);
        }
    }

    // ==================== Keys Methods ====================

    public Task<FunctionKeysResult> GetKeysAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Getting keys for Function '{FunctionName}' in Function App '{FunctionAppName}'",
            functionName, functionAppName);

        // Validation failures return Success false with the names echoed back. A null name is
        // turned into an empty string, so these fields are always populated.
        if (string.IsNullOrWhiteSpace(functionName))
        {
            return Task.FromResult(new FunctionKeysResult
            {
                Success = false,
                FunctionName = functionName ?? string.Empty,
                FunctionAppName = functionAppName ?? string.Empty,
                ErrorMessage = "Function name is required. The functionName parameter cannot be null or empty."
            });
        }

        if (string.IsNullOrWhiteSpace(functionAppName))
        {
            return Task.FromResult(new FunctionKeysResult
            {
                Success = false,
                FunctionName = functionName,
                FunctionAppName = functionAppName ?? string.Empty,
                ErrorMessage = "Function App name is required. The functionAppName parameter cannot be null or empty."
            });
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(new FunctionKeysResult
            {
                Success = false,
                FunctionName = functionName,
                FunctionAppName = functionAppName,
                ErrorMessage = "Subscription ID is required. The subscriptionId parameter cannot be null or empty."
            });
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(new FunctionKeysResult
            {
                Success = false,
                FunctionName = functionName,
                FunctionAppName = functionAppName,
                ErrorMessage = "Resource group name is required. The resourceGroupName parameter cannot be null or empty."
            });
        }

        try
        {
            var subscription = FindSubscription(subscriptionId);
            if (subscription == null)
            {
                return Task.FromResult(new FunctionKeysResult
                {
                    Success = false,
                    FunctionName = functionName,
                    FunctionAppName = functionAppName,
                    ErrorMessage = $"Subscription '{subscriptionId}' not found in configured subscriptions."
                });
            }

            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscriptionId, resourceGroupName!);

            // The index is shared by all three key sources, so every key in the result gets a
            // distinct, increasing position. With two function keys, a master key and one host
            // key, the indexes run 0, 1, 2, 3.
            var keys = new List<FunctionKeyInfo>();
            int index = 0;

            // Get function-level keys
            try
            {
                // Function-level keys are read in their own try block, so a failure here still
                // lets the host keys be collected. The overall result stays successful either way.
                var functionKeys = manager.GetFunctionKeys(functionAppName, functionName!);
                if (functionKeys != null)
                {
                    // A key named default, in any letter case, is flagged IsDefault. KeyType
                    // separates these per-function keys from the master and host keys added below.
                    foreach (var kvp in functionKeys)
                    {
                        keys.Add(new FunctionKeyInfo
                        {
                            Index = index++,
                            Name = kvp.Key,
                            Value = kvp.Value,
                            KeyType = "function",
                            IsDefault = string.Equals(kvp.Key, "default", StringComparison.OrdinalIgnoreCase)
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get function keys for '{FunctionName}'", functionName);
            }

            // Get host keys (includes master key and function app level keys)
            try
            {
                // Host keys belong to the app as a whole, so the same master and host keys appear
                // in the result for every function in that app.
                var hostKeys = manager.GetHostKeys(functionAppName);
                if (hostKeys != null)
                {
                    // Add master key
                    if (!string.IsNullOrWhiteSpace(hostKeys.MasterKey))
                    {
                        // The master key is listed under the fixed name _master and is never
                        // flagged as default. It is left out when blank.
                        keys.Add(new FunctionKeyInfo
                        {
                            Index = index++,
                            Name = "_master",
                            Value = hostKeys.MasterKey,
                            KeyType = "master",
                            IsDefault = false
                        });
                    }

                    // Add host-level function keys
                    if (hostKeys.FunctionKeys != null)
                    {
                        foreach (var kvp in hostKeys.FunctionKeys)
                        {
                            keys.Add(new FunctionKeyInfo
                            {
                                Index = index++,
                                Name = kvp.Key,
                                Value = kvp.Value,
                                KeyType = "host",
                                IsDefault = string.Equals(kvp.Key, "default", StringComparison.OrdinalIgnoreCase)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A host-key failure is only logged as a warning. The method still returns Success
                // true with whatever function keys were gathered, possibly an empty list.
                _logger.LogWarning(ex, "Failed to get host keys for '{FunctionAppName}'", functionAppName);
            }

            return Task.FromResult(new FunctionKeysResult
            {
                Success = true,
                FunctionName = functionName,
                FunctionAppName = functionAppName,
                Keys = keys
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting keys for Function '{FunctionName}'", functionName);

            // Reached only for failures outside the two inner blocks, such as creating the
            // connection or the manager.
            return Task.FromResult(new FunctionKeysResult
            {
                Success = false,
                FunctionName = functionName,
                FunctionAppName = functionAppName,
                ErrorMessage = ex.Message
            });
        }
    }

    // ==================== History Methods ====================

    public Task<FunctionHistoryResult> GetHistoryAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        int page = 1,
        int pageSize = 25,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Getting history for Function '{FunctionName}' in Function App '{FunctionAppName}' (page: {Page}, pageSize: {PageSize})",
            functionName, functionAppName, page, pageSize);

        // Ensure valid pagination values
        if (page <= 0) page = 1;
        // Page values are normalised before validation, so even error results report a usable page
        // and size. For example, page -3 with size 0 becomes page 1 with size 25.
        if (pageSize <= 0) pageSize = 25;
        if (string.IsNullOrWhiteSpace(functionName))
        {
            return Task.FromResult(new FunctionHistoryResult
            {
                Success = false,
                FunctionName = functionName ?? string.Empty,
                FunctionAppName = functionAppName ?? string.Empty,
                CurrentPage = page,
                PageSize = pageSize,
                ErrorMessage = "Function name is required. The functionName parameter cannot be null or empty."
            });
        }

        if (string.IsNullOrWhiteSpace(functionAppName))
        {
            return Task.FromResult(new FunctionHistoryResult
            {
                Success = false,
                FunctionName = functionName,
                FunctionAppName = functionAppName ?? string.Empty,
                CurrentPage = page,
                PageSize = pageSize,
                ErrorMessage = "Function App name is required. The functionAppName parameter cannot be null or empty."
            });
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(new FunctionHistoryResult
            {
                Success = false,
                FunctionName = functionName,
                FunctionAppName = functionAppName,
                CurrentPage = page,
                PageSize = pageSize,
                ErrorMessage = "Subscription ID is required. The subscriptionId parameter cannot be null or empty."
            });
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(new FunctionHistoryResult
            {
                Success = false,
                FunctionName = functionName,
                FunctionAppName = functionAppName,
                CurrentPage = page,
                PageSize = pageSize,
                ErrorMessage = "Resource group name is required. The resourceGroupName parameter cannot be null or empty."
            });
        }

        try
        {
            var subscription = FindSubscription(subscriptionId);
            if (subscription == null)
            {
                return Task.FromResult(new FunctionHistoryResult
                {
                    Success = false,
                    FunctionName = functionName,
                    FunctionAppName = functionAppName,
                    CurrentPage = page,
                    PageSize = pageSize,
                    ErrorMessage = $"Subscription '{subscriptionId}' not found in configured subscriptions."
                });
            }

            // Get Application Insights App ID from site configuration (instrumentation key)
            var appInsightsAppId = GetApplicationInsightsAppId(subscription, subscriptionId, resourceGroupName!, functionAppName);
            // History lives in Application Insights. Without an App ID resolved from the site's
            // instrumentation key there is nothing to query, so the call fails early with a hint
            // about the configuration.
            if (string.IsNullOrWhiteSpace(appInsightsAppId))
            {
                return Task.FromResult(new FunctionHistoryResult
                {
                    Success = false,
                    FunctionName = functionName,
                    FunctionAppName = functionAppName,
                    CurrentPage = page,
                    PageSize = pageSize,
                    ErrorMessage = "Application Insights App ID not found. Ensure the Function App has Application Insights configured."
                });
            }

            // A connection is built only once the App ID is known. The query then asks for page
            // times pageSize rows, which is 75 for page 3 of size 25, within a fixed 15-minute
            // window, so every page refetches all earlier rows.
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscriptionId, resourceGroupName!);

            // Query execution history - fetch more records for pagination
            var result = manager.GetFunctionExecutionHistory(
                appId: appInsightsAppId,
                functionAppWebSiteName: functionAppName,
                functionName: functionName!,
                maxRows: page * pageSize, // Fetch enough records for current page
                minutes: 15); // Default lookback

            // Rows become typed history entries, and the paging below slices this in-memory list.
            var entries = MapHistoryEntries(result);

            // Calculate pagination
            var totalCount = entries.Count;
            // Pages are counted from the rows that came back, not from the full history, and an
            // empty result still counts as one page. For 53 entries of size 25 there are 3 pages.
            var totalPages = totalCount > 0 ? (int)Math.Ceiling((double)totalCount / pageSize) : 1;

            // Ensure current page is valid
            if (page > totalPages) page = totalPages;

            // Apply pagination
            var pagedEntries = entries
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToList();

            // Because the page was clamped above, asking for page 5 with 53 entries returns page
            // 3, holding entries 51 to 53 after skipping 50.
            return Task.FromResult(new FunctionHistoryResult
            {
                Success = true,
                FunctionName = functionName,
                FunctionAppName = functionAppName,
                Entries = pagedEntries,
                TotalCount = totalCount,
                CurrentPage = page,
                PageSize = pageSize,
                TotalPages = totalPages
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting history for Function '{FunctionName}'", functionName);

            return Task.FromResult(new FunctionHistoryResult
            {
                Success = false,
                FunctionName = functionName,
                FunctionAppName = functionAppName,
                CurrentPage = page,
                PageSize = pageSize,
                ErrorMessage = ex.Message
            });
        }
    }

    // ==================== View Model Methods ====================

    public Task<object> GetDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Getting Function details view model for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        try
        {
            // resourceName is the function name, applicationName is FunctionAppName or com.gallerel.*
            var functionApp = ResolveFunctionApplication(applicationName);

            // The tuple comes from the application name. When that name lacks a resource group or
            // an app name, those are empty strings and the Azure block below is skipped entirely,
            // leaving every default in place.
            var subscription = functionApp.Subscription;
            var functionName = resourceName;
            var siteName = functionApp.FunctionAppName;

            // Default values for function properties
            string functionLanguage = string.Empty;
            // These defaults are what the view model shows when Azure is unreachable or the
            // function is missing. Each later lookup overwrites only its own values.
            bool isFunctionDisabled = false;
            string location = string.Empty;
            Dictionary<string, string> subscriptionTags = [];
            string appInsightsInstrumentationKey = string.Empty;
            var functionTriggerBindingsAsArray = Array.Empty<object>();
            var functionKeysList = new List<object>();

            try
            {
                // Subscription, resource group and site name must all be present before any call
                // to Azure is made.
                if (subscription != null && !string.IsNullOrWhiteSpace(functionApp.ResourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var manager = new WebSitesManager(connection, subscription.SubscriptionId, functionApp.ResourceGroupName);

                    // GetFunction is not wrapped in its own try block. If it throws, the site,
                    // config and key lookups below are skipped and only the outer warning is
                    // logged.
                    var function = manager.GetFunction(siteName!, functionName);
                    if (function is not null)
                    {
                        functionLanguage = function.Properties?.Language ?? string.Empty;
                        isFunctionDisabled = function.Properties?.IsDisabled ?? false;

                        // Get trigger bindings from Function.Properties.Config
                        if (function.Properties?.Config?.Bindings != null)
                        {
                            // Bindings are projected to plain type, direction and name triples
                            // with nulls replaced by empty strings, so the view always receives
                            // the same shape.
                            functionTriggerBindingsAsArray = [.. function.Properties.Config.Bindings
                                .Select(b => new
                                {
                                    type = b.Type ?? string.Empty,
                                    direction = b.Direction ?? string.Empty,
                                    name = b.Name ?? string.Empty
                                })];
                        }
                    }

                    // Get Web Site details for Location and Tags
                    try
                    {
                        // Location and tags are taken raw here. The other view models convert the
                        // location to a display name, drop hidden-link tags and sort the rest.
                        var webSite = manager.Get(siteName!);
                        if (webSite is not null)
                        {
                            location = webSite.Location ?? string.Empty;
                            subscriptionTags = webSite.Tags ?? [];
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get site details for {SiteName}", siteName);
                    }

                    // Get Application Settings for AppInsights InstrumentationKey
                    try
                    {
                        // The instrumentation key is read from the app settings only for display,
                        // and a missing setting becomes an empty string.
                        var appSettings = manager.GetConfig(siteName!);
                        if (appSettings is not null)
                        {
                            appInsightsInstrumentationKey = appSettings.APPINSIGHTS_INSTRUMENTATIONKEY ?? string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get app settings for {SiteName}", siteName);
                    }

                    // Get function keys
                    try
                    {
                        var functionKeys = manager.GetFunctionKeys(siteName!, functionName);
                        if (functionKeys is not null)
                        {
                            // Keys are numbered from 0 in the order the dictionary yields them,
                            // and each produces lowercase index, name and value members.
                            int keyIndex = 0;
                            foreach (var key in functionKeys)
                            {
                                functionKeysList.Add(new
                                {
                                    index = keyIndex++,
                                    name = key.Key,
                                    value = key.Value
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get function keys for {FunctionName}", functionName);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get function details from Azure for {FunctionName}", functionName);
            }

            // Map properties
            string isDisabledIcon = isFunctionDisabled
                ? "<i class=\"fas fa-fw fa-exclamation-triangle text-warning\"></i>"
                : "<i class=\"fas fa-fw fa-check-circle text-success\"></i>";

            // The status depends only on the disabled flag, so a function that could not be loaded
            // still shows as OK with the check icon.
            string statusText = isFunctionDisabled ? "Disabled" : "OK";

            // Load description from settings
            var functionsConfigDetails = subscription?.Functions;
            // The per-function entry is matched ignoring case on name, resource group and site.
            // When none matches, the global configuration supplies the description and thresholds.
            var specificFunctionDetails = functionsConfigDetails?.SpecificFunctions
                .FirstOrDefault(sf =>
                    string.Equals(sf.Name, functionName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.ResourceGroupName, functionApp.ResourceGroupName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.WebSite, siteName, StringComparison.OrdinalIgnoreCase));
            // View mode is passed, so a per-function entry that keeps UseGlobalThresholds on still
            // reports the global values.
            var threshold = BuildFunctionThresholdSetting(functionsConfigDetails, specificFunctionDetails, false);
            var functionDescription = threshold.Description;

            // The anonymous object is returned typed as object, so its member names are the
            // contract with whatever renders it. Renaming a member changes the output without any
            // compile error elsewhere.
            var viewModel = new
            {
                ResourceName = functionName,
                Name = functionName,
                ResourceType = "Function",
                ApplicationName = siteName,
                IsDisabled = isDisabledIcon,
                IsDisabledStatus = statusText,
                PortalUrl = _portalLinkService.GetFunctionPortalUrl(subscription?.SubscriptionId, functionApp.ResourceGroupName, siteName, resourceName) ?? string.Empty,
                WebSitePortalUrl = _portalLinkService.GetFunctionAppPortalUrl(subscription?.SubscriptionId, functionApp.ResourceGroupName, siteName) ?? string.Empty,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(
                    subscription?.DisplayName,
                    subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = functionApp.ResourceGroupName,
                Location = location,
                Language = functionLanguage,
                AppInsightsInstrumentationKey = appInsightsInstrumentationKey,
                Description = functionDescription,
                FunctionTriggerBindings = functionTriggerBindingsAsArray,
                FunctionKeys = functionKeysList,
                AdditionalProperties = subscriptionTags.Select(t => new { Key = t.Key, Value = t.Value }).ToArray(),
                ClearDateTimeUTC = threshold.ClearDateTimeUTC,
                ClearDateTime = threshold.ClearDateTime
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Function details view model for {ResourceName}", resourceName);
            // Only failures outside the guarded Azure block reach this point, for example from
            // parsing the application name or building portal links or thresholds. They are logged
            // and rethrown rather than turned into a result.
            throw;
        }
    }

    public Task<object> GetEditViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Getting Function edit view model for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        try
        {
            var functionApp = ResolveFunctionApplication(applicationName);

            var subscription = functionApp.Subscription;
            var siteName = functionApp.FunctionAppName;

            string functionLanguage = string.Empty;
            bool isFunctionDisabled = false;
            string location = string.Empty;
            string appInsightsInstrumentationKey = string.Empty;
            object[] subscriptionTags = [];

            try
            {
                if (subscription != null && !string.IsNullOrWhiteSpace(functionApp.ResourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var manager = new WebSitesManager(connection, subscription.SubscriptionId, functionApp.ResourceGroupName);

                    // As in the details view, the function lookup is not guarded on its own; an
                    // exception here skips the site and config lookups as well.
                    var function = manager.GetFunction(siteName!, resourceName);
                    if (function is not null)
                    {
                        functionLanguage = function.Properties?.Language ?? string.Empty;
                        isFunctionDisabled = function.Properties?.IsDisabled ?? false;
                    }

                    try
                    {
                        var webSite = manager.Get(siteName!);
                        if (webSite is not null)
                        {
                            // The raw location is converted to a display name by a helper that is
                            // given the connection factory, logger and subscription. A site
                            // without a location passes an empty string.
                            location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, webSite.Location ?? string.Empty);
                            // Tags whose key contains hidden-link in any letter case are dropped,
                            // and the rest are sorted by key in descending order and boxed for the
                            // view. For keys b, a and hidden-link-x the result is b, then a.
                            subscriptionTags = (webSite.Tags ?? [])
                                .Where(t => !t.Key.Contains("hidden-link", StringComparison.OrdinalIgnoreCase))
                                .OrderByDescending(t => t.Key)
                                .Select(t => (object)new
                                {
                                    Key = t.Key,
                                    Value = t.Value
                                })
                                .ToArray();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get site details for {SiteName}", siteName);
                    }

                    try
                    {
                        var appSettings = manager.GetConfig(siteName!);
                        if (appSettings is not null)
                        {
                            appInsightsInstrumentationKey = appSettings.APPINSIGHTS_INSTRUMENTATIONKEY ?? string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get app settings for {SiteName}", siteName);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get function details from Azure for {ResourceName}", resourceName);
            }

            // Edit mode uses bare icon classes and the word Enabled, whereas the details view uses
            // full HTML markup and the word OK.
            string editStatusIcon = isFunctionDisabled
                ? "far fa-fw fa-times-circle text-danger"
                : "far fa-fw fa-check-circle text-success";

            string editStatusText = isFunctionDisabled ? "Disabled" : "Enabled";

            var functionsConfigEdit = subscription?.Functions;
            var specificFunctionEdit = functionsConfigEdit?.SpecificFunctions
                .FirstOrDefault(sf =>
                    string.Equals(sf.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.ResourceGroupName, functionApp.ResourceGroupName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.WebSite, siteName, StringComparison.OrdinalIgnoreCase));
            // Edit mode is passed. Whenever a per-function entry exists, its own stored thresholds
            // and lookback are loaded even with UseGlobalThresholds on, so the form shows the
            // stored values next to the flag.
            var threshold = BuildFunctionThresholdSetting(functionsConfigEdit, specificFunctionEdit, true);

            // ShowAddToSettings is true exactly when no per-function entry matched. The lookback
            // options are marked using the enum's numeric value, which selects an option only when
            // that number is one of the listed minute counts.
            var viewModel = new
            {
                ResourceName = resourceName,
                Name = resourceName,
                ResourceType = "Function",
                ApplicationName = siteName,
                IsDisabledIcon = editStatusIcon,
                IsDisabledStatus = editStatusText,
                PortalUrl = _portalLinkService.GetFunctionPortalUrl(subscription?.SubscriptionId, functionApp.ResourceGroupName, siteName, resourceName) ?? string.Empty,
                WebSitePortalUrl = _portalLinkService.GetFunctionAppPortalUrl(subscription?.SubscriptionId, functionApp.ResourceGroupName, siteName) ?? string.Empty,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(
                    subscription?.DisplayName,
                    subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = functionApp.ResourceGroupName,
                SubscriptionDisplayName = subscription?.DisplayName ?? string.Empty,
                Location = location,
                Language = functionLanguage,
                AppInsightsInstrumentationKey = appInsightsInstrumentationKey,
                ShowAddToSettings = specificFunctionEdit == null,
                Description = threshold.Description,
                AdditionalProperties = subscriptionTags,
                ClearDateTime = threshold.ClearDateTime,
                ClearDateTimeUTC = threshold.ClearDateTimeUTC,
                UseGlobalThresholdsProp = threshold.UseGlobalThresholds ? "checked" : string.Empty,
                ThresholdConfiguration = BuildFunctionThresholdViewModel(threshold),
                SelectedLookBackInterval = threshold.LookbackTimeSpan.ToString(),
                lookBackIntervals = BuildLookBackIntervals(((int)threshold.LookbackTimeSpan).ToString())
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Function edit view model for {ResourceName}", resourceName);
            throw;
        }
    }

    public Task<object> GetHistoryViewModelAsync(
        string resourceName,
        string applicationName,
        int page = 1,
        int pageSize = 25,
        string? lookBackInterval = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Getting Function history view model for {ResourceName} in {ApplicationName} (page: {Page})",
            resourceName, applicationName, page);

        try
        {
            // Page and size are normalised first. Unlike GetHistoryAsync, the page is clamped to
            // the last page further down only when there are rows.
            page = page <= 0 ? 1 : page;
            pageSize = pageSize <= 0 ? 25 : pageSize;

            // resourceName is the function name, applicationName is FunctionAppName or com.gallerel.*
            var functionApp = ResolveFunctionApplication(applicationName);
            var subscription = functionApp.Subscription;
            var resourceGroupName = functionApp.ResourceGroupName;
            var siteName = functionApp.FunctionAppName;

            var specificFunction = subscription?.Functions?.SpecificFunctions
                .FirstOrDefault(sf =>
                    string.Equals(sf.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.ResourceGroupName, resourceGroupName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.WebSite, siteName, StringComparison.OrdinalIgnoreCase));

            // Thresholds are resolved in view mode, so the duration limits applied to rows come
            // from the global configuration unless the function has an entry with
            // UseGlobalThresholds turned off.
            var threshold = BuildFunctionThresholdSetting(subscription?.Functions, specificFunction, false);
            // An explicit interval wins over the configured one. Otherwise the lookback enum's
            // numeric value is used directly as minutes; an interval of P6H gives a 360-minute
            // window.
            var lookbackMinutes = string.IsNullOrWhiteSpace(lookBackInterval)
                ? (int)threshold.LookbackTimeSpan
                : ParseLookBackIntervalToMinutes(lookBackInterval);

            var failedFunctions = new List<object>();
            var location = string.Empty;
            var language = string.Empty;
            var appInsightsInstrumentationKey = string.Empty;
            var subscriptionTags = Array.Empty<object>();
            try
            {
                // Subscription, resource group and site name are all required here; without any
                // one of them every Azure-derived value keeps its default and the failed list
                // stays empty.
                if (subscription != null && !string.IsNullOrWhiteSpace(resourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);
                    try
                    {
                        var webSite = manager.Get(siteName!);
                        if (webSite is not null)
                        {
                            location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, webSite.Location ?? string.Empty);
                            subscriptionTags = (webSite.Tags ?? [])
                                .Where(t => !t.Key.Contains("hidden-link", StringComparison.OrdinalIgnoreCase))
                                .OrderByDescending(t => t.Key)
                                .Select(t => (object)new { Key = t.Key, Value = t.Value })
                                .ToArray();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get site details for Function history {SiteName}", siteName);
                    }

                    try
                    {
                        // Here the function lookup has its own try block. Its location is used
                        // only when the site provided none.
                        var function = manager.GetFunction(siteName!, resourceName);
                        if (function is not null)
                        {
                            language = function.Properties?.Language ?? string.Empty;
                            if (string.IsNullOrWhiteSpace(location))
                            {
                                location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, function.Location ?? string.Empty);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get Function details for history {ResourceName}", resourceName);
                    }

                    try
                    {
                        var appSettings = manager.GetConfig(siteName!);
                        appInsightsInstrumentationKey = appSettings?.APPINSIGHTS_INSTRUMENTATIONKEY ?? string.Empty;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get Function app settings for history {SiteName}", siteName);
                    }

                    // The App ID lookup catches its own errors and returns null. A missing or
                    // unmatched instrumentation key therefore leaves the list empty instead of
                    // failing the page.
                    var appInsightsAppId = GetApplicationInsightsAppId(subscription, subscription.SubscriptionId, resourceGroupName, siteName!);
                    if (!string.IsNullOrWhiteSpace(appInsightsAppId))
                    {
                        // At most 500 rows are fetched for the chosen window, and all paging
                        // happens in memory afterwards. This call has no try block of its own, so
                        // a query failure is caught by the outer block and leaves the list empty.
                        var result = manager.GetFunctionExecutionHistory(
                            appInsightsAppId,
                            siteName!,
                            resourceName,
                            maxRows: 500,
                            minutes: lookbackMinutes);
                        // Rows are shaped for display and marked against the resolved duration
                        // thresholds, which are given in milliseconds.
                        failedFunctions = MapExecutionHistoryRows(result, threshold.DurationWarning, threshold.DurationError);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get function execution history from Azure for {ResourceName}", resourceName);
            }

            var totalCount = failedFunctions.Count;
            // 120 rows at 25 per page give 5 pages. With no rows the count stays at 1 and the page
            // is not clamped, which changes nothing because the list is empty.
            var totalPages = totalCount > 0 ? (int)Math.Ceiling((double)totalCount / pageSize) : 1;
            if (totalCount > 0 && page > totalPages) page = totalPages;
            var pagedFailedFunctions = failedFunctions
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToList();

            // Formatting with the invariant culture keeps this string identical to the option
            // values in BuildLookBackIntervals, which marks the selection by exact string
            // comparison.
            var lookbackMinutesString = lookbackMinutes.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Pagination carries the page links plus counts. ItemsPerPage is the number of rows
            // actually on this page, not the page size, so a last page of 3 rows reports 3.
            var viewModel = new
            {
                ResourceName = resourceName,
                ProgrammaticId = resourceName,
                ResourceType = "Function",
                description = threshold.Description,
                IsDisabledIcon = "DESC",
                Name = siteName,
                HistoryText = "View history",
                ActionPageName = "History",
                SubscriptionDisplayName = subscription?.DisplayName ?? string.Empty,
                HasNoticeContent = false,
                PortalUrl = _portalLinkService.GetFunctionPortalUrl(subscription?.SubscriptionId, resourceGroupName, siteName, resourceName) ?? string.Empty,
                WebSitePortalUrl = _portalLinkService.GetFunctionAppPortalUrl(subscription?.SubscriptionId, resourceGroupName, siteName) ?? string.Empty,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = resourceGroupName,
                Location = location,
                Language = language,
                AppInsightsInstrumentationKey = appInsightsInstrumentationKey,
                Tags = subscriptionTags,
                ClearDateTime = threshold.ClearDateTime,
                ClearDateTimeUTC = threshold.ClearDateTimeUTC,
                ClearDateTimeUTCFormatted = threshold.ClearDateTimeUTCFormatted,
                FailedFunctions = pagedFailedFunctions,
                SelectedTimeSpanInMinutes = lookbackMinutesString,
                lookBackIntervals = BuildLookBackIntervals(lookbackMinutesString),
                ThresholdConfiguration = BuildFunctionThresholdViewModel(threshold),
                Pagination = new
                {
                    Pages = BuildPaginationPages(page, totalPages),
                    TotalItems = totalCount,
                    ItemsPerPage = pagedFailedFunctions.Count,
                    CurrentPage = page,
                    TotalPages = totalPages
                },
                ShowAddToSettings = true
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Function history view model for {ResourceName}", resourceName);
            throw;
        }
    }
    public Task<object> GetManageKeysViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Getting Function manage keys view model for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        try
        {
            // resourceName is the function name, applicationName is FunctionAppName or com.gallerel.*
            var functionApp = ResolveFunctionApplication(applicationName);

            var subscription = functionApp.Subscription;
            var siteName = functionApp.FunctionAppName;

            // Get function properties from Azure
            string functionLanguage = string.Empty;
            string location = string.Empty;
            string appInsightsInstrumentationKey = string.Empty;
            object[] subscriptionTags = [];
            var functionKeysList = new List<object>();
            // The key counter starts at 0 for each request and numbers keys in the order
            // GetFunctionKeys returns them.
            int index = 0;
            // Kept outside the Azure block, so the settings lookup after it still works when every
            // Azure call fails.
            FunctionConfiguration? functionsConfig = subscription?.Functions;
            SpecificFunctionConfiguration? specificFunction = null;

            try
            {
                if (subscription != null && !string.IsNullOrWhiteSpace(functionApp.ResourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var manager = new WebSitesManager(connection, subscription.SubscriptionId, functionApp.ResourceGroupName);

                    // Get Web Site details for Location and Tags
                    try
                    {
                        var webSite = manager.Get(siteName!);
                        if (webSite is not null)
                        {
                            location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, webSite.Location ?? string.Empty);
                            subscriptionTags = (webSite.Tags ?? [])
                                .Where(t => !t.Key.Contains("hidden-link", StringComparison.OrdinalIgnoreCase))
                                .OrderByDescending(t => t.Key)
                                .Select(t => (object)new { Key = t.Key, Value = t.Value })
                                .ToArray();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get site details for Function keys {SiteName}", siteName);
                    }

                    // Get function properties
                    try
                    {
                        var function = manager.GetFunction(siteName!, resourceName);
                        if (function is not null)
                        {
                            functionLanguage = function.Properties?.Language ?? string.Empty;
                            // The settings entry is matched here once the function is confirmed to
                            // exist. If this point is never reached, the fallback after the Azure
                            // calls runs the same match.
                            specificFunction = functionsConfig?.SpecificFunctions
                                .FirstOrDefault(sf =>
                                    string.Equals(sf.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
                                    string.Equals(sf.ResourceGroupName, functionApp.ResourceGroupName, StringComparison.OrdinalIgnoreCase) &&
                                    string.Equals(sf.WebSite, siteName, StringComparison.OrdinalIgnoreCase));

                            // Get location from function if not already set
                            if (string.IsNullOrWhiteSpace(location))
                            {
                                location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, function.Location ?? string.Empty);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get Function details for keys {ResourceName}", resourceName);
                    }

                    // Get Application Settings for AppInsights InstrumentationKey
                    try
                    {
                        var appSettings = manager.GetConfig(siteName!);
                        appInsightsInstrumentationKey = appSettings?.APPINSIGHTS_INSTRUMENTATIONKEY ?? string.Empty;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get Function app settings for keys {SiteName}", siteName);
                    }

                    // Get function keys
                    try
                    {
                        var functionKeys = manager.GetFunctionKeys(siteName!, resourceName);
                        if (functionKeys is not null)
                        {
                            foreach (var key in functionKeys)
                            {
                                // These members are PascalCase, unlike the lowercase members the
                                // details view model uses for keys.
                                functionKeysList.Add((object)new
                                {
                                    Name = key.Key,
                                    Value = key.Value,
                                    Index = index++
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get function keys for {ResourceName}", resourceName);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get keys from Azure for {ResourceName}", resourceName);
            }

            // Load description and clear datetime from settings
            specificFunction ??= functionsConfig?.SpecificFunctions
                .FirstOrDefault(sf =>
                    string.Equals(sf.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.ResourceGroupName, functionApp.ResourceGroupName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.WebSite, siteName, StringComparison.OrdinalIgnoreCase));
            // Resolved in view mode. This view uses only the description and clear-time strings
            // from the result.
            var threshold = BuildFunctionThresholdSetting(functionsConfig, specificFunction, false);

            var viewModel = new
            {
                SubscriptionDisplayName = subscription?.DisplayName ?? string.Empty,
                ProgrammaticId = resourceName,
                ResourceName = resourceName,
                Description = threshold.Description,
                ResourceType = "Function",
                ApplicationName = siteName,
                HasNoticeContent = false,
                PortalUrl = _portalLinkService.GetFunctionPortalUrl(subscription?.SubscriptionId, functionApp.ResourceGroupName, siteName, resourceName) ?? string.Empty,
                WebSitePortalUrl = _portalLinkService.GetFunctionAppPortalUrl(subscription?.SubscriptionId, functionApp.ResourceGroupName, siteName) ?? string.Empty,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(
                    subscription?.DisplayName,
                    subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = functionApp.ResourceGroupName,
                Location = location,
                Language = functionLanguage,
                AppInsightsInstrumentationKey = appInsightsInstrumentationKey,
                AdditionalProperties = subscriptionTags,
                ClearDateTime = threshold.ClearDateTime,
                ClearDateTimeUTC = threshold.ClearDateTimeUTC,
                FunctionKeys = functionKeysList
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Function manage keys view model for {ResourceName}", resourceName);
            throw;
        }
    }

    public Task<object> GetTestInvokeViewModelAsync(
        string resourceName,
        string applicationName,
        string? inputPayload = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Getting Function test invoke view model for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        try
        {
            // resourceName is the function name, applicationName is FunctionAppName or com.gallerel.*
            var functionApp = ResolveFunctionApplication(applicationName);

            var subscription = functionApp.Subscription;
            var siteName = functionApp.FunctionAppName;

            // testDataList keeps typed key records for InvokeFunction, while functionKeysList
            // holds the same keys as plain objects for the view. Both carry the same index values.
            var testDataList = new List<FunctionKeyInfo>();
            var functionKeysList = new List<object>();
            // These are the only methods offered in the view. InvokeFunction sends POST for POST
            // or PUT and GET for anything else.
            var httpMethods = new[] { "POST", "GET" };
            string functionLanguage = string.Empty;
            string location = string.Empty;
            string appInsightsInstrumentationKey = string.Empty;
            var subscriptionTags = Array.Empty<object>();
            string defaultTestBody = string.Empty;
            string testResultBody = string.Empty;
            string testResultStatusCode = string.Empty;
            bool hasTestResult = false;
            string invokeUrlTemplate = string.Empty;
            // foundFunction records that the lookup ran without throwing, and hasFunction that it
            // returned a function. Together they separate a missing function from a failed lookup.
            bool hasFunction = false;
            bool foundFunction = false;
            FunctionConfiguration? functionsConfig = subscription?.Functions;
            SpecificFunctionConfiguration? specificFunction = null;

            try
            {
                if (subscription != null && !string.IsNullOrWhiteSpace(functionApp.ResourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var manager = new WebSitesManager(connection, subscription.SubscriptionId, functionApp.ResourceGroupName);

                    // Get Web Site details for Location and Tags
                    try
                    {
                        var webSite = manager.Get(siteName!);
                        if (webSite is not null)
                        {
                            location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, webSite.Location ?? string.Empty);
                            subscriptionTags = (webSite.Tags ?? [])
                                .Where(t => !t.Key.Contains("hidden-link", StringComparison.OrdinalIgnoreCase))
                                .OrderByDescending(t => t.Key)
                                .Select(t => (object)new { Key = t.Key, Value = t.Value })
                                .ToArray();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get site details for test invoke of {SiteName}", siteName);
                    }

                    // Get function properties
                    try
                    {
                        var function = manager.GetFunction(siteName!, resourceName);
                        // Set only after GetFunction returns, so an exception leaves it false and
                        // the page falls through to the normal view instead of the
                        // missing-function message.
                        foundFunction = true;
                        hasFunction = function is not null;
                        if (function is not null)
                        {
                            functionLanguage = function.Properties?.Language ?? string.Empty;
                            invokeUrlTemplate = function.Properties?.InvokeUrlTemplate ?? string.Empty;
                            // The function's stored test data seeds the request body box. When
                            // that data is a JSON object with a body member, only that member is
                            // shown.
                            defaultTestBody = TryGetFunctionTestBody(function.Properties?.TestData);
                            specificFunction = functionsConfig?.SpecificFunctions
                                .FirstOrDefault(sf =>
                                    string.Equals(sf.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
                                    string.Equals(sf.ResourceGroupName, functionApp.ResourceGroupName, StringComparison.OrdinalIgnoreCase) &&
                                    string.Equals(sf.WebSite, siteName, StringComparison.OrdinalIgnoreCase));

                            // Get location from function if not already set from site details
                            if (string.IsNullOrWhiteSpace(location))
                            {
                                location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, function.Location ?? string.Empty);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get Function details for test invoke of {ResourceName}", resourceName);
                    }

                    // Get Application Settings for AppInsights InstrumentationKey
                    try
                    {
                        var appSettings = manager.GetConfig(siteName!);
                        appInsightsInstrumentationKey = appSettings?.APPINSIGHTS_INSTRUMENTATIONKEY ?? string.Empty;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get Function app settings for test invoke of {SiteName}", siteName);
                    }

                    // Get function keys
                    try
                    {
                        var functionKeys = manager.GetFunctionKeys(siteName!, resourceName);
                        if (functionKeys is not null)
                        {
                            foreach (var key in functionKeys)
                            {
                                // The index is taken from the list's current count, so keys are
                                // numbered 0, 1, 2 in insertion order and stay aligned with
                                // functionKeysList.
                                var keyInfo = new FunctionKeyInfo
                                {
                                    Index = testDataList.Count,
                                    Name = key.Key,
                                    Value = key.Value
                                };

                                testDataList.Add(keyInfo);

                                functionKeysList.Add((object)new
                                {
                                    Name = keyInfo.Name,
                                    Value = keyInfo.Value,
                                    Index = keyInfo.Index
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to get function keys for test invoke of {ResourceName}", resourceName);
                    }

                    // A call is made only when a payload was posted and the function has an invoke
                    // URL. A first page load with no payload just builds the form.
                    if (!string.IsNullOrWhiteSpace(inputPayload) && !string.IsNullOrWhiteSpace(invokeUrlTemplate))
                    {
                        var requestData = ParseFunctionInvokeRequest(inputPayload);
                        // The body being sent replaces the default test body, so the form
                        // re-displays what was submitted. A null body becomes empty.
                        defaultTestBody = requestData.Body ?? string.Empty;
                        var result = InvokeFunction(manager, siteName!, resourceName, invokeUrlTemplate, requestData, testDataList);
                        testResultBody = result.Body ?? string.Empty;
                        // The status is shown as the numeric code followed by the text form of the
                        // StatusCode value.
                        testResultStatusCode = $"{(int)result.StatusCode} {result.StatusCode}";
                        hasTestResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get Azure details for test invoke of {ResourceName}", resourceName);
            }

            // A lookup that succeeded but returned null means the function is gone from the app,
            // so a short error object replaces the whole view model.
            if (foundFunction && !hasFunction)
            {
                return Task.FromResult<object>(new
                {
                    InputDataIsIncorrect = true,
                    Title = "Input data is incorrect",
                    Information = "No match; it appears this Function no longer exists. Please remove it from the Agent configuration or contact the System Administrator to review the configuration and access rights."
                });
            }

            // A function without an invoke URL template cannot be called over HTTP, so a
            // not-available notice replaces the test form. This check applies even when a payload
            // was posted, since no call was made for it.
            if (hasFunction && string.IsNullOrWhiteSpace(invokeUrlTemplate))
            {
                return Task.FromResult<object>(new
                {
                    InputDataIsIncorrect = true,
                    Title = "Test not available",
                    Information = "The Test feature has yet to be available for this type of Azure Function. However, don't hesitate to contact Gallerel support for further information."
                });
            }

            specificFunction ??= functionsConfig?.SpecificFunctions
                .FirstOrDefault(sf =>
                    string.Equals(sf.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.ResourceGroupName, functionApp.ResourceGroupName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.WebSite, siteName, StringComparison.OrdinalIgnoreCase));
            var threshold = BuildFunctionThresholdSetting(functionsConfig, specificFunction, false);

            var viewModel = new
            {
                SubscriptionDisplayName = subscription?.DisplayName ?? string.Empty,
                ProgrammaticId = resourceName,
                ResourceName = resourceName,
                Description = threshold.Description,
                ResourceType = "Function",
                ApplicationName = siteName,
                PortalUrl = _portalLinkService.GetFunctionPortalUrl(subscription?.SubscriptionId, functionApp.ResourceGroupName, siteName, resourceName) ?? string.Empty,
                WebSitePortalUrl = _portalLinkService.GetFunctionAppPortalUrl(subscription?.SubscriptionId, functionApp.ResourceGroupName, siteName) ?? string.Empty,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(
                    subscription?.DisplayName,
                    subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = functionApp.ResourceGroupName,
                Location = location,
                Language = functionLanguage,
                AppInsightsInstrumentationKey = appInsightsInstrumentationKey,
                AdditionalProperties = subscriptionTags,
                ClearDateTime = threshold.ClearDateTime,
                ClearDateTimeUTC = threshold.ClearDateTimeUTC,
                InvokeUrlTemplate = invokeUrlTemplate,
                HTTPMethods = httpMethods,
                FunctionKeys = functionKeysList,
                DefaultTestBody = defaultTestBody,
                TestResultBody = testResultBody,
                HasTestResult = hasTestResult,
                TestResultStatusCode = testResultStatusCode
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Function test invoke view model for {ResourceName}", resourceName);
            throw;
        }
    }

    public Task<object> GetRunLogAsync(
        string resourceName,
        string applicationName,
        string operationId,
        string invocationId,
        int page = 1,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Getting Function run log for {ResourceName} in {ApplicationName} (operationId: {OperationId}, invocationId: {InvocationId}, page: {Page})",
            resourceName, applicationName, operationId, invocationId, page);

        try
        {
            // Only a lower bound is applied to the page. A page past the end gives an empty runLog
            // while Pagination still lists every page.
            if (page <= 0) page = 1;

            var functionApp = ResolveFunctionApplication(applicationName);

            var subscription = functionApp.Subscription;
            var resourceGroupName = functionApp.ResourceGroupName;
            var siteName = functionApp.FunctionAppName;

            var logRows = new List<object>();

            try
            {
                if (subscription != null && !string.IsNullOrWhiteSpace(resourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
                {
                    // The App ID is resolved before any connection is created here. Without one
                    // the log stays empty and the page still renders.
                    var appInsightsAppId = GetApplicationInsightsAppId(subscription, subscription.SubscriptionId, resourceGroupName, siteName);
                    if (!string.IsNullOrWhiteSpace(appInsightsAppId))
                    {
                        var connection = _connectionFactory.CreateForSubscription(subscription);
                        var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);

                        var result = manager.GetFunctionRunLog(appInsightsAppId, operationId, invocationId);
                        // Only the first table of the query result is read. Columns are located by
                        // name, so their order in the query does not matter, and a missing column
                        // yields empty values.
                        var table = result?.Tables?.FirstOrDefault();

                        if (table?.Rows is not null)
                        {
                            var columns = table.Columns?.Select(c => c.Name).ToList() ?? [];
                            int timestampIdx = columns.IndexOf("timestamp");
                            int messageIdx = columns.IndexOf("message");
                            int logLevelIdx = columns.IndexOf("logLevel");

                            foreach (var row in table.Rows)
                            {
                                var timestamp = GetRowValue(row, timestampIdx);
                                var message = GetRowValue(row, messageIdx);
                                var logLevel = GetRowValue(row, logLevelIdx);

                                // A timestamp that fails to parse leaves ts at its default value
                                // instead of skipping the row.
                                DateTimeOffset.TryParse(timestamp, out var ts);

                                // Each row keeps its raw message and level and gains an icon
                                // chosen from the level, plus a local-time timestamp with
                                // milliseconds.
                                logRows.Add(new
                                {
                                    statusIcon = GetFunctionLogRunStatusIcon(logLevel),
                                    timestamp = ts.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff"),
                                    message,
                                    logLevel
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get function run log from Azure for {ResourceName}", resourceName);
            }

            // Run logs are paged at a fixed 10 rows, so 23 log lines give 3 pages and the last
            // page holds 3 rows.
            int rowsPerPage = 10;
            int totalCount = logRows.Count;
            int totalPages = totalCount > 0 ? (int)Math.Ceiling((double)totalCount / rowsPerPage) : 1;
            var pagedRows = logRows
                .Skip((page - 1) * rowsPerPage)
                .Take(rowsPerPage)
                .ToList();

            return Task.FromResult<object>(new
            {
                invocationId,
                operationId,
                runLog = pagedRows,
                Pagination = new
                {
                    Pages = BuildPaginationPages(page, totalPages),
                    TotalItems = totalCount,
                    ItemsPerPage = pagedRows.Count,
                    CurrentPage = page,
                    TotalPages = totalPages
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Function run log for {ResourceName}", resourceName);
            throw;
        }
    }

    private static string GetFunctionLogRunStatusIcon(string? logLevel)
    {
        // The level is upper-cased with invariant rules, so Error, error and ERROR map alike, and
        // null or unknown levels get the neutral circle. For example, Warn gives the warning
        // triangle and Trace the muted bug icon.
        return logLevel?.ToUpperInvariant() switch
        {
            "ERROR" or "CRITICAL" => "fa-times-circle text-danger",
            "WARNING" or "WARN" => "fa-exclamation-triangle text-warning",
            "INFO" or "INFORMATION" => "fa-info-circle text-info",
            "DEBUG" or "TRACE" => "fa-bug text-muted",
            _ => "fa-circle text-muted"
        };
    }

    public Task<object> ListFailedFunctionsAsync(
        string resourceName,
        string applicationName,
        string? lookBackInterval = null,
        int page = 1,
        bool isNotLimited = false,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Listing failed functions for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        try
        {
            // resourceName is the function name, applicationName is FunctionAppName or com.gallerel.*
            var functionApp = ResolveFunctionApplication(applicationName);
            var subscription = functionApp.Subscription;
            var resourceGroupName = functionApp.ResourceGroupName;
            var siteName = functionApp.FunctionAppName;

            var specificFunction = subscription?.Functions?.SpecificFunctions
                .FirstOrDefault(sf =>
                    string.Equals(sf.Name, resourceName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.ResourceGroupName, resourceGroupName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(sf.WebSite, siteName, StringComparison.OrdinalIgnoreCase));

            // Thresholds are resolved in view mode, and the lookback follows the same rule as the
            // history view: an explicit interval wins, otherwise the enum's number is used as
            // minutes.
            var threshold = BuildFunctionThresholdSetting(subscription?.Functions, specificFunction, false);
            var lookbackMinutes = string.IsNullOrWhiteSpace(lookBackInterval)
                ? (int)threshold.LookbackTimeSpan
                : ParseLookBackIntervalToMinutes(lookBackInterval);

            var failedFunctions = new List<object>();
            var location = string.Empty;
            var language = string.Empty;
            var appInsightsInstrumentationKey = string.Empty;
            var subscriptionTags = Array.Empty<object>();

            try
            {
                // Subscription, resource group and site are all required before any Azure call;
                // otherwise the list and every detail stay empty.
                if (subscription != null && !string.IsNullOrWhiteSpace(resourceGroupName) && !string.IsNullOrWhiteSpace(siteName))
                {
                    // Here the App ID is resolved before anything else, and site, function and
                    // config details are gathered only when it exists. An app without Application
                    // Insights therefore also shows no location, language or tags.
                    var appInsightsAppId = GetApplicationInsightsAppId(subscription, subscription.SubscriptionId, resourceGroupName, siteName);
                    if (!string.IsNullOrWhiteSpace(appInsightsAppId))
                    {
                        var connection = _connectionFactory.CreateForSubscription(subscription);
                        var manager = new WebSitesManager(connection, subscription.SubscriptionId, resourceGroupName);

                        try
                        {
                            var webSite = manager.Get(siteName!);
                            if (webSite is not null)
                            {
                                location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, webSite.Location ?? string.Empty);
                                subscriptionTags = (webSite.Tags ?? [])
                                    .Where(t => !t.Key.Contains("hidden-link", StringComparison.OrdinalIgnoreCase))
                                    .OrderByDescending(t => t.Key)
                                    .Select(t => (object)new { Key = t.Key, Value = t.Value })
                                    .ToArray();
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Failed to get site details for failed Function history {SiteName}", siteName);
                        }

                        try
                        {
                            var function = manager.GetFunction(siteName!, resourceName);
                            if (function is not null)
                            {
                                language = function.Properties?.Language ?? string.Empty;
                                if (string.IsNullOrWhiteSpace(location))
                                {
                                    location = AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, function.Location ?? string.Empty);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Failed to get Function details for failed Function history {ResourceName}", resourceName);
                        }

                        try
                        {
                            var appSettings = manager.GetConfig(siteName!);
                            appInsightsInstrumentationKey = appSettings?.APPINSIGHTS_INSTRUMENTATIONKEY ?? string.Empty;
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, "Failed to get Function app settings for failed Function history {SiteName}", siteName);
                        }

                        // Up to 5000 rows are requested when isNotLimited is set and 500
                        // otherwise, all within the lookback window. This call is not guarded on
                        // its own, so a failure leaves the list empty through the outer catch.
                        var result = manager.GetFunctionExecutionHistory(
                            appInsightsAppId,
                            siteName!,
                            resourceName,
                            maxRows: isNotLimited ? 5000 : 500, // Limit to comply with App Insights limitations
                            minutes: lookbackMinutes,
                            success: null);
                        failedFunctions = MapExecutionHistoryRows(result, threshold.DurationWarning, threshold.DurationError);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get failed function executions from Azure for {ResourceName}", resourceName);
            }

            // The page size is fixed at 25. The page is used as given, so a page of 0 or less
            // makes Skip receive a negative count, which LINQ treats as zero, and the first 25
            // rows are returned.
            int rowsPerPage = 25;
            int totalCount = failedFunctions.Count;
            int totalPages = totalCount > 0 ? (int)Math.Ceiling((double)totalCount / rowsPerPage) : 1;
            var pagedFailedFunctions = failedFunctions
                .Skip((page - 1) * rowsPerPage)
                .Take(rowsPerPage)
                .ToList();

            var lookbackMinutesString = lookbackMinutes.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // The clear time comes straight from the per-function entry in round-trip O format. It
            // is empty when there is no entry or no clear time, and the same string fills all
            // three clear-time members.
            string clearDateTime = specificFunction?.ClearDateTimeUTC?.ToString("O", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;

            // AllFailedFunctions carries the full unpaged list next to the current page.
            // ShowAddToSettings stays true while no clear time is stored for this function.
            var viewModel = new
            {
                ProgrammaticId = resourceName,
                ResourceName = resourceName,
                ResourceType = "Function - Failed Execution",
                Description = threshold.Description,
                Description2 = "Failed Functions History",
                HistoryText = "Failed execution",
                SubscriptionDisplayName = subscription?.DisplayName ?? string.Empty,
                ApplicationName = siteName,
                ShowHistoryOnly = true,
                PortalUrl = _portalLinkService.GetFunctionPortalUrl(subscription?.SubscriptionId, functionApp.ResourceGroupName, siteName, resourceName) ?? string.Empty,
                WebSitePortalUrl = _portalLinkService.GetWebAppPortalUrl(subscription?.SubscriptionId, functionApp.ResourceGroupName, siteName) ?? string.Empty,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(
                    subscription?.DisplayName,
                    subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = functionApp.ResourceGroupName,
                Location = location,
                Language = language,
                AppInsightsInstrumentationKey = appInsightsInstrumentationKey,
                Tags = subscriptionTags,
                ClearDateTime = clearDateTime,
                ClearDateTimeUTC = clearDateTime,
                ClearDateTimeUTCFormatted = clearDateTime,
                FailedFunctions = pagedFailedFunctions,
                AllFailedFunctions = failedFunctions,
                TotalCount = failedFunctions.Count,
                SelectedTimeSpanInMinutes = lookbackMinutesString,
                lookBackIntervals = BuildLookBackIntervals(lookbackMinutesString),
                ThresholdConfiguration = BuildFunctionThresholdViewModel(threshold),
                Pagination = new
                {
                    Pages = BuildPaginationPages(page, totalPages),
                    TotalItems = totalCount,
                    ItemsPerPage = pagedFailedFunctions.Count,
                    CurrentPage = page,
                    TotalPages = totalPages
                },
                ShowAddToSettings = specificFunction?.ClearDateTimeUTC is null
            };

            return Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error listing failed functions for {ResourceName}", resourceName);
            throw;
        }
    }

    private static FunctionThresholdSetting BuildFunctionThresholdSetting(
        FunctionConfiguration? functionsConfig,
        SpecificFunctionConfiguration? specificFunction,
        bool editMode,
        Settings.Enums.LookbackTimeSpan? selectedLookbackTimeSpan = null)
    {
        // A missing global configuration is replaced by a default instance, so the global branch
        // always has values to read.
        functionsConfig ??= new FunctionConfiguration();

        // Without a per-function entry, UseGlobalThresholds reports true.
        var useGlobalThresholds = specificFunction?.UseGlobalThresholds ?? true;
        // Global values apply when there is no entry, or when the entry opts into global
        // thresholds outside edit mode. An entry with UseGlobalThresholds true thus shows global
        // durations in view mode but its own stored durations in edit mode. An entry with it false
        // shows its own values in both modes.
        var useGlobalValues = specificFunction == null || (useGlobalThresholds && !editMode);
        // An explicitly passed lookback overrides both sources. Otherwise the lookback follows the
        // same global-or-entry choice as the thresholds.
        var lookbackTimeSpan = selectedLookbackTimeSpan
            ?? (useGlobalValues
                ? functionsConfig.LookbackTimeSpan
                : specificFunction!.LookbackTimeSpan);

        // The description falls back from the entry to the global description to empty,
        // independently of the threshold choice. The three clear-time strings hold the same
        // round-trip O format value.
        return new FunctionThresholdSetting
        {
            Description = specificFunction?.Description ?? functionsConfig.Description ?? string.Empty,
            ClearDateTime = specificFunction?.ClearDateTimeUTC?.ToString("O", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty,
            ClearDateTimeUTC = specificFunction?.ClearDateTimeUTC?.ToString("O", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty,
            ClearDateTimeUTCFormatted = specificFunction?.ClearDateTimeUTC?.ToString("O", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty,
            UseGlobalThresholds = useGlobalThresholds,
            LookbackTimeSpan = lookbackTimeSpan,
            DurationWarning = useGlobalValues
                ? functionsConfig.DurationWarning
                : specificFunction!.DurationWarning,
            DurationError = useGlobalValues
                ? functionsConfig.DurationError
                : specificFunction!.DurationError,
            MinExecutionCountWarning = useGlobalValues
                ? functionsConfig.MinExecutionCountWarning
                : specificFunction!.MinExecutionCountWarning,
            MinExecutionCountError = useGlobalValues
                ? functionsConfig.MinExecutionCountError
                : specificFunction!.MinExecutionCountError,
            MaxExecutionCountWarning = useGlobalValues
                ? functionsConfig.MaxExecutionCountWarning
                : specificFunction!.MaxExecutionCountWarning,
            MaxExecutionCountError = useGlobalValues
                ? functionsConfig.MaxExecutionCountError
                : specificFunction!.MaxExecutionCountError
        };
    }

    private static object BuildFunctionThresholdViewModel(FunctionThresholdSetting setting)
    {
        // Each threshold appears under both a PascalCase and a camelCase key. The dictionary uses
        // the default case-sensitive comparer, so both keys coexist. With a case-insensitive
        // comparer, the index initialisers would silently overwrite one with the other. The
        // lookback is stored as its integer value.
        return new Dictionary<string, object>
        {
            ["Description"] = setting.Description,
            ["ClearDateTime"] = setting.ClearDateTime,
            ["ClearDateTimeUTC"] = setting.ClearDateTimeUTC,
            ["ClearDateTimeUTCFormatted"] = setting.ClearDateTimeUTCFormatted,
            ["UseGlobalThresholds"] = setting.UseGlobalThresholds,
            ["LookbackTimeSpan"] = (int)setting.LookbackTimeSpan,
            ["DurationWarning"] = setting.DurationWarning,
            ["DurationError"] = setting.DurationError,
            ["MinExecutionCountWarning"] = setting.MinExecutionCountWarning,
            ["MinExecutionCountError"] = setting.MinExecutionCountError,
            ["MaxExecutionCountWarning"] = setting.MaxExecutionCountWarning,
            ["MaxExecutionCountError"] = setting.MaxExecutionCountError,
            ["durationWarning"] = setting.DurationWarning,
            ["durationError"] = setting.DurationError,
            ["minExecutionCountWarning"] = setting.MinExecutionCountWarning,
            ["minExecutionCountError"] = setting.MinExecutionCountError,
            ["maxExecutionCountWarning"] = setting.MaxExecutionCountWarning,
            ["maxExecutionCountError"] = setting.MaxExecutionCountError
        };
    }

    /// <summary>
    /// Finds a subscription by SubscriptionId.
    /// </summary>
    private SubscriptionSettings? FindSubscription(string subscriptionId)
    {
        return AgentHelper.GetSubscriptionById(subscriptionId, _settings);
    }

    private SubscriptionSettings? FindSubscriptionByDisplayName(string displayName)
    {
        return AgentHelper.GetSubscription(displayName, _settings);
    }

    private (SubscriptionSettings? Subscription, string? ResourceGroupName, string? FunctionAppName) ResolveFunctionApplication(string applicationName)
    {
        var (parts, subscription) = AgentHelper.ParseApplicationName(applicationName, _settings, true);

        // Part 1 of the parsed name is taken as the resource group and part 2 as the function app.
        // A name that yields two parts gives an empty app name, and one with a single part leaves
        // both empty, which makes the view model methods skip their Azure calls.
        var resourceGroupName = parts.Length >= 2 ? parts[1] : string.Empty;
        var functionAppName = parts.Length >= 3 ? parts[2] : string.Empty;

        return (subscription, resourceGroupName, functionAppName);
    }

    /// <summary>
    /// Gets the Application Insights App ID from the site's instrumentation key configuration.
    /// </summary>
    private string? GetApplicationInsightsAppId(SubscriptionSettings subscription, string subscriptionId, string resourceGroupName, string siteName)
    {
        try
        {
            // A separate connection and manager are built here, so callers that already hold a
            // manager still make their own config request along this path.
            var connection = _connectionFactory.CreateForSubscription(subscription);
            var manager = new WebSitesManager(connection, subscriptionId, resourceGroupName);

            // Get site config to find APPINSIGHTS_INSTRUMENTATIONKEY
            var appSettings = manager.GetConfig(siteName);
            var instrumentationKey = appSettings?.APPINSIGHTS_INSTRUMENTATIONKEY;

            // Without an instrumentation key there is nothing to match against the components, so
            // null is returned after a warning.
            if (string.IsNullOrWhiteSpace(instrumentationKey))
            {
                _logger.LogWarning("No Application Insights instrumentation key found for site {SiteName}", siteName);
                return null;
            }

            // Get all Application Insights components in the subscription and find the one matching our instrumentation key
            var appInsightsManager = new ApplicationInsightsManager(connection, subscriptionId);
            // Every component in the subscription is listed, not only those in the site's resource
            // group, so a component in another group still matches.
            var components = appInsightsManager.GetComponents();

            // Keys are compared ignoring case, and the first match wins. If two components shared
            // a key, the one listed first would be used.
            var matchingComponent = components?.FirstOrDefault(c =>
                string.Equals(c.Properties?.InstrumentationKey, instrumentationKey, StringComparison.OrdinalIgnoreCase));

            // A missing match and a match without an AppId are logged the same way, and both
            // return null.
            if (matchingComponent?.Properties?.AppId == null)
            {
                _logger.LogWarning("No Application Insights component found matching instrumentation key for site {SiteName}", siteName);
            }

            return matchingComponent?.Properties?.AppId;
        }
        catch (Exception ex)
        {
            // Any exception, including one from listing the components, is reduced to a warning
            // and null, so the calling page can still render.
            _logger.LogWarning(ex, "Failed to get Application Insights App ID for site {SiteName}", siteName);
            return null;
        }
    }

    /// <summary>
    /// Maps Application Insights query results to failed executions list.
    /// </summary>
    private List<object> MapExecutionHistoryRows(PrimaryResult? result, int durationWarningMs, int durationErrorMs)
    {
        var rows = new List<object>();
        // Only the first table is read. A result without rows produces an empty list, never null.
        var table = result?.Tables?.FirstOrDefault();
        if (table?.Rows is null)
        {
            return rows;
        }

        // Column positions are looked up by name once per result. A column absent from the query
        // gets index -1, and every read of it returns an empty string.
        var columns = table.Columns?.Select(c => c.Name).ToList() ?? [];
        int timestampIdx = columns.IndexOf("timestamp");
        int successIdx = columns.IndexOf("success");
        int resultCodeIdx = columns.IndexOf("resultCode");
        int durationIdx = columns.IndexOf("duration");
        int operationIdIdx = columns.IndexOf("operation_Id");
        int invocationIdIdx = columns.IndexOf("invocationId");

        foreach (var row in table.Rows)
        {
            var timestamp = GetRowValue(row, timestampIdx);
            var success = GetRowValue(row, successIdx);
            var resultCode = GetRowValue(row, resultCodeIdx);
            var durationValue = GetRowValue(row, durationIdx);
            var operationId = GetRowValue(row, operationIdIdx);
            var invocationId = GetRowValue(row, invocationIdIdx);

            // Unparseable timestamps and durations keep their default values, so a row without a
            // duration still appears and shows 0ms.
            DateTimeOffset.TryParse(timestamp, out var startDateTime);
            // The duration is parsed with the invariant culture and any number style, so 1234.5
            // reads as 1234.5 milliseconds on every machine.
            double.TryParse(durationValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var durationMs);

            // Success requires the text True in any letter case. An empty or any other value
            // counts as failed, with the result code in brackets, for example Failed (500).
            bool isSuccess = string.Equals(success, "True", StringComparison.OrdinalIgnoreCase);
            var duration = TimeSpan.FromMilliseconds(durationMs);
            string durationDisplay = FormatDuration(duration);
            string statusIcon = isSuccess
                ? "<i class=\"fas fa-fw fa-check-circle text-success\"></i>"
                : "<i class=\"fas fa-fw fa-times-circle text-danger\"></i>";
            string statusText = isSuccess ? "Success" : $"Failed ({resultCode})";
            // With a warning of 1000 ms and an error of 5000 ms, a 6000 ms run gets the error
            // icon, a 2000 ms run the warning icon, and a 500 ms run no icon.
            string durationIcon = GetDurationEvaluationIcon(duration, durationWarningMs, durationErrorMs);

            // Times are given both in local time and as UTC text. durationInMS uses the N0 format
            // of the current culture, so 1234.4 becomes 1,234 ms where commas group digits.
            rows.Add(new
            {
                startDateTimeLocal = startDateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"),
                startDateTime = $"{startDateTime.UtcDateTime:yyyy-MM-dd HH:mm:ss} UTC",
                resultCode,
                duration = durationDisplay,
                durationInMS = $"{durationMs:N0} ms",
                durationIcon,
                appInsightsOperationId = operationId,
                appInsightsInvocationId = invocationId,
                status = new
                {
                    icon = statusIcon,
                    text = statusText
                }
            });
        }

        return rows;
    }

    private static List<FunctionHistoryEntry> MapHistoryEntries(PrimaryResult? result)
    {
        var entries = new List<FunctionHistoryEntry>();
        var table = result?.Tables?.FirstOrDefault();
        if (table?.Rows is null)
        {
            return entries;
        }

        var columns = table.Columns?.Select(c => c.Name).ToList() ?? [];
        int timestampIdx = columns.IndexOf("timestamp");
        int successIdx = columns.IndexOf("success");
        int resultCodeIdx = columns.IndexOf("resultCode");
        int durationIdx = columns.IndexOf("duration");
        int operationIdIdx = columns.IndexOf("operation_Id");
        int invocationIdIdx = columns.IndexOf("invocationId");
        // operation_Name is mapped to TriggerType, so a query without that column leaves
        // TriggerType empty.
        int operationNameIdx = columns.IndexOf("operation_Name");

        foreach (var row in table.Rows)
        {
            var timestamp = GetRowValue(row, timestampIdx);
            var resultCode = GetRowValue(row, resultCodeIdx);
            var durationValue = GetRowValue(row, durationIdx);
            var invocationId = GetRowValue(row, invocationIdIdx);

            DateTimeOffset.TryParse(timestamp, out var startDateTime);
            double.TryParse(durationValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var durationMs);

            // A missing or non-numeric result code gives a StatusCode of 0. Unlike the display
            // rows, the status text here carries no code.
            int.TryParse(resultCode, out var statusCode);
            var success = GetRowValue(row, successIdx);
            string statusText = string.Equals(success, "True", StringComparison.OrdinalIgnoreCase)
                ? "Success"
                : "Failed";

            entries.Add(new FunctionHistoryEntry
            {
                InvocationId = invocationId ?? string.Empty,
                StartTime = startDateTime,
                Duration = TimeSpan.FromMilliseconds(durationMs),
                Status = statusText,
                StatusCode = statusCode,
                TriggerType = GetRowValue(row, operationNameIdx)
            });
        }

        return entries;
    }

    /// <summary>
    /// Gets a value from a row at the specified index, returning empty string if index is out of range.
    /// </summary>
    private static string GetRowValue(List<string> row, int index)
    {
        // A negative index from a missing column and a row shorter than the column list both yield
        // an empty string, as does a null cell.
        if (index >= 0 && index < row.Count)
        {
            return row[index] ?? string.Empty;
        }

        return string.Empty;
    }

    private static string FormatDuration(TimeSpan duration)
    {
        // The hour part uses TotalHours, so durations past a day keep counting hours. 26 hours
        // gives 26h 0m 0s, and 3,725,000 ms gives 1h 2m 5s.
        if (duration.TotalHours >= 1)
        {
            return $"{(int)duration.TotalHours}h {duration.Minutes}m {duration.Seconds}s";
        }

        // 95,000 ms gives 1m 35s, and the milliseconds are dropped.
        if (duration.TotalMinutes >= 1)
        {
            return $"{duration.Minutes}m {duration.Seconds}s";
        }

        // 1,500 ms gives 1s 500ms. Anything under a second falls through to plain milliseconds,
        // such as 250ms.
        if (duration.TotalSeconds >= 1)
        {
            return $"{duration.Seconds}s {duration.Milliseconds}ms";
        }

        return $"{duration.Milliseconds}ms";
    }

    private static string GetDurationEvaluationIcon(TimeSpan duration, int warningMs, int errorMs)
    {
        // The error threshold is checked first, so a run over both limits shows only the error
        // icon. A threshold of 0 or less disables that check.
        if (errorMs > 0 && duration.TotalMilliseconds >= errorMs)
        {
            return "<i class=\"fas fa-fw fa-exclamation-circle text-danger\" title=\"Duration exceeds error threshold\"></i>";
        }

        if (warningMs > 0 && duration.TotalMilliseconds >= warningMs)
        {
            return "<i class=\"fas fa-fw fa-exclamation-triangle text-warning\" title=\"Duration exceeds warning threshold\"></i>";
        }

        return string.Empty;
    }

    private static string TryGetFunctionTestBody(string? testData)
    {
        // Blank test data gives an empty body.
        if (string.IsNullOrWhiteSpace(testData))
        {
            return string.Empty;
        }

        try
        {
            using var testDataJson = JsonDocument.Parse(testData);
            // Only a JSON object with a body member is unwrapped. body.ToString returns a string
            // member's text without quotes and any other kind as raw JSON, so {"body":"hi"} yields
            // hi.
            if (testDataJson.RootElement.ValueKind == JsonValueKind.Object &&
                testDataJson.RootElement.TryGetProperty("body", out var body))
            {
                return body.ToString();
            }
        }
        catch (JsonException)
        {
            // Text that is not JSON is shown as it is, and so is valid JSON without a body member.
            return testData;
        }

        return testData;
    }

    private static FunctionInvokeRequest ParseFunctionInvokeRequest(string? inputPayload)
    {
        // No payload gives an empty request, which InvokeFunction sends as GET with no headers,
        // key, query or body.
        if (string.IsNullOrWhiteSpace(inputPayload))
        {
            return new FunctionInvokeRequest();
        }

        try
        {
            using var json = JsonDocument.Parse(inputPayload);
            var root = json.RootElement;

            // A data member on an object replaces the root. A string value is itself parsed as
            // JSON, so data may carry the request either nested or as an encoded string.
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("data", out var wrappedData))
            {
                root = wrappedData.ValueKind == JsonValueKind.String
                    ? JsonDocument.Parse(wrappedData.GetString() ?? string.Empty).RootElement
                    : wrappedData;
            }

            // Property names match ignoring case, so httpMethod, HTTPMethod and httpmethod all
            // bind. GetRawText runs inside the using scope because elements of a disposed
            // JsonDocument cannot be read.
            var request = JsonSerializer.Deserialize<FunctionInvokeRequest>(
                root.GetRawText(),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // A JSON null deserialises to null and is replaced by an empty request.
            return request ?? new FunctionInvokeRequest();
        }
        catch (JsonException)
        {
            // Any JSON error, including one raised while parsing the inner data string, makes the
            // entire original payload the body with no other fields set.
            return new FunctionInvokeRequest { Body = inputPayload };
        }
    }

    private static Libraries.Api.ApiResponse InvokeFunction(
        WebSitesManager manager,
        string siteName,
        string functionName,
        string invokeUrlTemplate,
        FunctionInvokeRequest request,
        List<FunctionKeyInfo> functionKeys)
    {
        // Headers with blank names are dropped, and the rest are collected ignoring case. Two
        // names that differ only in case make ToDictionary throw, which the callers' catch blocks
        // handle. A null header list gives an empty case-insensitive dictionary.
        var headers = request.Headers?
            .Where(h => !string.IsNullOrWhiteSpace(h.Name))
            .ToDictionary(h => h.Name, h => h.Value ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // A named key is looked up by name among the keys passed in. Its value is sent as the
        // x-functions-key header, replacing any header of that name. An unknown key name adds
        // nothing.
        if (!string.IsNullOrWhiteSpace(request.FunctionKey))
        {
            var selectedKey = functionKeys.FirstOrDefault(k => string.Equals(k.Name, request.FunctionKey, StringComparison.OrdinalIgnoreCase));
            if (selectedKey != null)
            {
                headers["x-functions-key"] = selectedKey.Value;
            }
        }

        // POST and PUT, in any letter case, are sent as POST. Every other method, including a
        // missing one, is sent as GET.
        var method = Libraries.Api.Requests.ApiRequestMethod.GET;
        if (string.Equals(request.HTTPMethod, "POST", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(request.HTTPMethod, "PUT", StringComparison.OrdinalIgnoreCase))
        {
            method = Libraries.Api.Requests.ApiRequestMethod.POST;
        }

        // GET requests are sent without a body even when the request carried one.
        string? body = method == Libraries.Api.Requests.ApiRequestMethod.GET ? null : request.Body;

        // Query parameters with blank names are skipped. Values are added unencoded, and nulls
        // become empty strings first.
        var queryParams = new Flurl.QueryParamCollection();
        if (request.QueryParameter != null)
        {
            foreach (var qp in request.QueryParameter.Where(q => !string.IsNullOrWhiteSpace(q.Name)))
            {
                queryParams.Add(qp.Name, qp.Value ?? string.Empty, isEncoded: false, Flurl.NullValueHandling.Remove);
            }
        }

        return manager.InvokeFunction(siteName, functionName, invokeUrlTemplate, body, method, headers, queryParams);
    }

    private static int ParseLookBackIntervalToMinutes(string lookBackInterval)
    {
        // Plain integers are taken directly as minutes, so 90 means 90 minutes even though it is
        // not one of the listed options.
        if (int.TryParse(lookBackInterval, out var minutes))
        {
            return minutes;
        }

        // Otherwise a word or an ISO 8601 style duration is matched ignoring case: P6H gives 360
        // and week gives 10080. Anything unrecognised falls back to 15 minutes.
        return lookBackInterval?.ToUpperInvariant() switch
        {
            "HOUR" or "P1H" => 60,
            "P1D" or "DAY" => 1440,
            "WEEK" or "P7D" => 10080,
            "P5M" => 5,
            "P15M" => 15,
            "P30M" => 30,
            "P6H" => 360,
            "P12H" => 720,
            "P28D" => 40320,
            _ => 15
        };
    }

    private static List<object> BuildLookBackIntervals(string? selectedValue = null)
    {
        // The option values are minute counts as strings, matching what
        // ParseLookBackIntervalToMinutes returns for each of them.
        var intervals = new[]
        {
            ("5", "5 minutes"),
            ("15", "15 minutes"),
            ("30", "30 minutes"),
            ("60", "1 hour"),
            ("360", "6 hours"),
            ("720", "12 hours"),
            ("1440", "1 day"),
            ("10080", "7 days"),
            ("40320", "28 days")
        };

        // An option is marked selected by exact string comparison with the selected value, which
        // defaults to 15 when none is given. A value such as 90 selects nothing.
        return intervals.Select(i => new
        {
            Value = i.Item1,
            Name = i.Item2,
            DisplayName = i.Item2,
            Selected = i.Item1 == (selectedValue ?? "15") ? "selected" : ""
        }).Cast<object>().ToList();
    }

    private static List<object> BuildPaginationPages(int currentPage, int totalPages)
    {
        var pages = new List<object>();

        // The list is always a previous link, one entry per page, then a next link, so it holds
        // totalPages plus two items.
        var prevPage = currentPage > 1 ? currentPage - 1 : currentPage;
        pages.Add(new
        {
            Page = prevPage,
            DisplayText = "«",
            State = currentPage <= 1 ? "disabled" : string.Empty
        });

        // For page 2 of 3 the entries are « to 1, then 1, 2 marked active, 3, then » to 3. On page
        // 1 the previous link points to page 1 and is disabled, and on the last page the next link
        // is disabled the same way.
        for (int i = 1; i <= totalPages; i++)
        {
            pages.Add(new
            {
                Page = i,
                DisplayText = i.ToString(),
                State = i == currentPage ? "active" : string.Empty
            });
        }

        var nextPage = currentPage < totalPages ? currentPage + 1 : currentPage;
        pages.Add(new
        {
            Page = nextPage,
            DisplayText = "»",
            State = currentPage >= totalPages ? "disabled" : string.Empty
        });

        return pages;
    }

    /// <summary>
    /// Holds the merged description, clear-time strings, lookback and thresholds that
    /// BuildFunctionThresholdSetting resolves from the global and per-function settings. Its
    /// properties are init-only, so a resolved setting cannot change after creation.
    /// </summary>
    private sealed class FunctionThresholdSetting
    {
        public string Description { get; init; } = string.Empty;
        public string ClearDateTime { get; init; } = string.Empty;
        public string ClearDateTimeUTC { get; init; } = string.Empty;
        public string ClearDateTimeUTCFormatted { get; init; } = string.Empty;
        public bool UseGlobalThresholds { get; init; }
        public Settings.Enums.LookbackTimeSpan LookbackTimeSpan { get; init; }
        /// <summary>
        /// Duration thresholds are in milliseconds, because GetDurationEvaluationIcon compares them
        /// with a run's total milliseconds.
        /// </summary>
        public int DurationWarning { get; init; }
        public int DurationError { get; init; }
        public int MinExecutionCountWarning { get; init; }
        public int MinExecutionCountError { get; init; }
        public int MaxExecutionCountWarning { get; init; }
        public int MaxExecutionCountError { get; init; }
    }

    /// <summary>
    /// The shape of the test-invoke payload after ParseFunctionInvokeRequest. Its property names
    /// are what the posted JSON must use, matched ignoring case.
    /// </summary>
    private sealed class FunctionInvokeRequest
    {
        public string? HTTPMethod { get; set; }
        public string? FunctionKey { get; set; }
        public List<FunctionInvokeNameValue>? QueryParameter { get; set; }
        public List<FunctionInvokeNameValue>? Headers { get; set; }
        public string? Body { get; set; }
    }

    /// <summary>
    /// Name defaults to empty, so an entry without a name is filtered out by the blank-name checks
    /// in InvokeFunction.
    /// </summary>
    private sealed class FunctionInvokeNameValue
    {
        public string Name { get; set; } = string.Empty;
        public string? Value { get; set; }
    }
}
