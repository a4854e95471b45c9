using Gallerel.Agent.Azure.Models.Actions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service interface for Azure Function action operations with clean typed parameters
/// following ADR-005 pattern. Controllers resolve ResourceId â†’ individual typed parameters
/// before calling these methods.
/// </summary>
public interface IFunctionActionService
{
    /// <summary>
    /// Invokes an Azure Function with optional request body.
    /// </summary>
    Task<FunctionActionResult> RunAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        string? requestBody = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets key information for an Azure Function.
    /// </summary>
    Task<FunctionKeysResult> GetKeysAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Enables monitoring for an Azure Function.
    /// </summary>
    Task<FunctionActionResult> EnableAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Disables monitoring for an Azure Function.
    /// </summary>
    Task<FunctionActionResult> DisableAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Invokes an Azure Function via admin endpoint with optional input payload.
    /// </summary>
    Task<FunctionActionResult> InvokeAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        string? inputPayload = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Clears all failed function executions (operations with status 702) from History for the specified Function App.
    /// </summary>
    Task<FunctionActionResult> ClearFailedExecutionsAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a specific function key.
    /// </summary>
    Task<FunctionActionResult> DeleteKeyAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        string keyName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Renews (changes) a function key with a new or auto-generated value.
    /// </summary>
    Task<FunctionActionResult> RenewKeyAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        string keyName,
        string? keyValue = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Saves specific configuration settings for a function.
    /// </summary>
    Task<FunctionActionResult> SaveSpecificAsync(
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
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets function execution history for a tracked function.
    /// Retrieves historical function executions from the database with pagination.
    /// </summary>
    Task<FunctionHistoryResult> GetHistoryAsync(
        string functionName,
        string functionAppName,
        string subscriptionId,
        string resourceGroupName,
        int page = 1,
        int pageSize = 25,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the details view model for a function resource.
    /// </summary>
    Task<object> GetDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the edit view model for a function resource.
    /// </summary>
    Task<object> GetEditViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the history view model for a function resource.
    /// Retrieves failed function execution history for the tracked function.
    /// </summary>
    Task<object> GetHistoryViewModelAsync(
        string resourceName,
        string applicationName,
        int page = 1,
        int pageSize = 25,
        string? lookBackInterval = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the manage keys view model for a function resource.
    /// </summary>
    Task<object> GetManageKeysViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the test invoke view model for a function resource.
    /// </summary>
    Task<object> GetTestInvokeViewModelAsync(
        string resourceName,
        string applicationName,
        string? inputPayload = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets detailed run log for a specific function execution.
    /// </summary>
    Task<object> GetRunLogAsync(
        string resourceName,
        string applicationName,
        string operationId,
        string invocationId,
        int page = 1,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Lists failed functions for a monitored Azure Function or FunctionApp resource.
    /// Direct proxy pattern -- no serialization/deserialization round-trip.
    /// </summary>
    Task<object> ListFailedFunctionsAsync(
        string resourceName,
        string applicationName,
        string? lookBackInterval = null,
        int page = 1,
        bool isNotLimited = false,
        CancellationToken cancellationToken = default);

}
