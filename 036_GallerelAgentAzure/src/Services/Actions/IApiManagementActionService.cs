namespace Gallerel.Agent.Azure.Services.Actions;

using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.Azure.Models.Actions;

/// <summary>
/// Service for API Management actions: test API, save logger, save certificate thresholds, save API.
/// </summary>
public interface IApiManagementActionService
{
    /// <summary>
    /// operationId is optional and httpMethod defaults to "GET". requestBody is optional, for
    /// methods that send a body.
    /// </summary>
    Task<ApiManagementTestResult> TestApiAsync(
        string apiName,
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        string? operationId = null,
        string httpMethod = "GET",
        string? requestBody = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The result type is specific to network status. The other operations return
    /// ApiManagementTestResult.
    /// </summary>
    Task<ApiManagementNetworkStatusResult> GetNetworkStatusAsync(
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// data is optional and is passed through as the logger configuration.
    /// </summary>
    Task<ApiManagementTestResult> SaveLoggerConfigAsync(
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        string? data = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Both limits are nullable, and description is optional as well.
    /// </summary>
    Task<ApiManagementTestResult> SaveCertificateThresholdsAsync(
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        int? warningLimit = null,
        int? errorLimit = null,
        string? description = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Reports its outcome through ApiManagementTestResult, the same result type as a test call.
    /// </summary>
    Task<ApiManagementTestResult> SaveApiAsync(
        string apiName,
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The API is identified by name, service, subscription and resource group.
    /// </summary>
    Task<ApiManagementTestResult> DeleteApiAsync(
        string apiName,
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Identified by loggerName. The service, subscription and resource group parameters follow in
    /// the same order as for the other calls.
    /// </summary>
    Task<ApiManagementTestResult> DeleteLoggerAsync(
        string loggerName,
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        CancellationToken cancellationToken = default);

    /// <summary>Return ViewModel for Service details (singular) page.</summary>
    Task<object> GetServiceDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>Return ViewModel for API details (singular) page.</summary>
    Task<object> GetApiDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>Return ViewModel for API edit (singular) page.</summary>
    Task<object> GetApiEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>Return ViewModel for API test (singular) page.</summary>
    Task<object> GetApiTestViewModelAsync(string resourceName, string applicationName, int page = 1, CancellationToken cancellationToken = default);

    /// <summary>Return ViewModel for certificate details (singular) page.</summary>
    Task<object> GetCertificateDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>Return ViewModel for certificate edit (singular) page.</summary>
    Task<object> GetCertificateEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>Return ViewModel for logger details (singular) page.</summary>
    Task<object> GetLoggerDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>Return ViewModel for logger edit (singular) page.</summary>
    Task<object> GetLoggerEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>Return ViewModel for create logger (singular) page.</summary>
    Task<object> GetCreateLoggerViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>Invoke API with HTTP method and optional JSON body.</summary>
    Task<object> InvokeApiAsync(
        string resourceName,
        string serviceName,
        string subscriptionId,
        string resourceGroupName,
        string invokeJson,
        CancellationToken cancellationToken = default);
}
