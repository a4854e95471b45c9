namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for evaluating API Management monitoring data.
/// </summary>
public interface IApiManagementEvaluationService
{
    /// <summary>
    /// Evaluates an API Management service and returns evaluation result.
    /// </summary>
    /// <param name="serviceName">The service name.</param>
    /// <param name="provisioningState">The provisioning state.</param>
    /// <param name="clearDateTime">Optional date/time until which results should be overridden to OK.</param>
    /// <returns>Evaluation result with status, reason, Azure state, and timestamps.</returns>
    ApiManagementServiceEvaluationResult EvaluateService(string serviceName, string provisioningState, DateTimeOffset? clearDateTime = null);

    /// <summary>
    /// Evaluates an API and returns evaluation result.
    /// </summary>
    /// <param name="apiName">The API name.</param>
    /// <param name="isCurrent">Whether the API is current.</param>
    /// <param name="clearDateTime">Optional date/time until which results should be overridden to OK.</param>
    /// <returns>Evaluation result with status, reason, isCurrent, and timestamps.</returns>
    ApiManagementApiEvaluationResult EvaluateApi(string apiName, bool isCurrent, DateTimeOffset? clearDateTime = null);

    /// <summary>
    /// Evaluates an API Management logger and returns evaluation result.
    /// </summary>
    /// <param name="loggerName">The logger name.</param>
    /// <param name="hasValidResourceId">Whether the logger has a valid resource ID.</param>
    /// <param name="eventHubFound">Whether the event hub was found.</param>
    /// <param name="eventHubEnabled">Whether the event hub is enabled.</param>
    /// <param name="clearDateTime">Optional date/time until which results should be overridden to OK.</param>
    /// <returns>Evaluation result with status, reason, and timestamps.</returns>
    ApiManagementLoggerEvaluationResult EvaluateLogger(string loggerName, bool hasValidResourceId, bool eventHubFound, bool eventHubEnabled, DateTimeOffset? clearDateTime = null);

    /// <summary>
    /// Evaluates an API Management certificate expiration and returns evaluation result.
    /// </summary>
    /// <param name="certificateName">The certificate name.</param>
    /// <param name="expirationDate">The certificate expiration date.</param>
    /// <param name="warningThresholdDays">The warning threshold in days.</param>
    /// <param name="errorThresholdDays">The error threshold in days.</param>
    /// <param name="clearDateTime">Optional date/time until which results should be overridden to OK.</param>
    /// <returns>Evaluation result with status, reason, expiration date, and timestamps.</returns>
    ApiManagementCertificateEvaluationResult EvaluateCertificate(string certificateName, DateTimeOffset expirationDate, int warningThresholdDays, int errorThresholdDays, DateTimeOffset? clearDateTime = null);

    /// <summary>
    /// Evaluates an API Management network status and returns evaluation result.
    /// </summary>
    /// <param name="serviceName">The service name.</param>
    /// <param name="status">The network status.</param>
    /// <param name="lastUpdated">The last updated timestamp.</param>
    /// <param name="clearDateTime">Optional date/time until which results should be overridden to OK.</param>
    /// <returns>Evaluation result with status, reason, lastUpdated, and ResourceLastEvaluatedUtc.</returns>
    ApiManagementNetworkStatusEvaluationResult EvaluateNetworkStatus(string serviceName, string status, DateTimeOffset? lastUpdated, DateTimeOffset? clearDateTime = null);
}
