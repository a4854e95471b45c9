/*
 * Turns web service monitoring messages into status resources held in Resources: one per service,
 * plus a separate certificate resource when the response carried certificates. ProcessAsync routes
 * each message. An initial-collection marker only sets InitialProsessingComplete, and a delete
 * request removes both resources. Otherwise ProcessWebServiceData evaluates the certificate, then
 * either the failure flags or the HTTP code, body and response-time checks, and passes the outcome
 * through HandleRetryLogic. Resources are matched by name, application name and category, while
 * retry counters persist across calls in a dictionary keyed by application id and service name.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring.Models;
using Gallerel.Agent.WebServices.Helpers;
using Gallerel.Agent.WebServices.Models;
using Gallerel.Agent.WebServices.Services;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.WebServices.DataPipelines.WebServices.Monitoring
{
    /// <summary>
    /// Data processor for Web Services monitoring. Processes monitoring data from web services and creates resources for monitoring in ServiceControl.
    /// </summary>
    /// <param name="logger">ILogger instance for logging.</param>
    /// <param name="categoryTypes">Services for handling categories.</param>
    /// <param name="requester">Service for handling HTTP requests to web services.</param>
    /// <exception cref="System.ArgumentNullException"></exception>
    public class WebServicesMonitorDataProcessor(
        CategoryTypeService categoryTypes,
        ILogger<WebServicesMonitorDataProcessor> logger,
        IWebRequesterHelperService requester) : IMonitorProcessor<MonitorUnionType, SourceType>
    {
        /// <summary>
        /// ILogger instance for logging.
        /// </summary>
        readonly ILogger<WebServicesMonitorDataProcessor> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        /// <summary>
        /// Service for handling HTTP requests to web services.
        /// </summary>
        readonly IWebRequesterHelperService _requester = requester ?? throw new ArgumentNullException(nameof(requester));

        /// <summary>
        /// Gets the source type that this processor handles. This is used to determine which processor should be invoked for a given data type.
        /// </summary>
        public SourceType HandledType => SourceType.WebService;

        /// <summary>
        /// Remaining tolerated failures per service, keyed as ApplicationId_Name; set from the
        /// configured RetryCount and decremented by HandleRetryLogic across successive messages.
        /// </summary>
        private readonly Dictionary<string, int> _retryCounters = [];

        /// <summary>
        /// Indicates whether the initial processing has been completed. This is set to true after processing the first batch of monitoring data.
        /// </summary>
        public bool InitialProsessingComplete { get; set; }

        /// <summary>
        /// Collection of resources to be monitored in ServiceControl.
        /// </summary>
        public ResourceCollection Resources { get; } = [];

        /// <summary>
        /// Processes the incoming monitoring <paramref name="message"/> and updates the internal resource collection.
        /// </summary>
        /// <param name="message">Monitoring union containing Web Service monitoring data to process.</param>
        /// <param name="token">Cancellation token for aborting processing.</param>
        /// <returns>Task representing the asynchronous processing operation.</returns>
        public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
        {
            // A null message throws rather than being ignored.
            ArgumentNullException.ThrowIfNull(message);

            // Messages without web service data are ignored and complete immediately.
            if (message.WebServiceMonitoringType is WebServiceMonitoringData ws)
            {
                // Flags are checked in this order, so a message marked initial-collection-complete
                // is neither evaluated nor deleted, even if it also carries Delete or server data.
                if (ws.InitialCollectionComplete)
                {
                    _logger.LogDebug("Initial collection complete for WebService '{Name}'", message.WebServiceMonitoringType.Name);
                    this.InitialProsessingComplete = true;
                }
                else if (ws.Delete)
                {
                    HandleResourceDeletion(message.WebServiceMonitoringType);
                }
                else if (!(ws is { ServerData: null }) && ws.WebServiceConfiguration is not null)
                {
                    // Reached only when both ServerData and WebServiceConfiguration are present; a
                    // message lacking either is dropped without any change to Resources.
                    try
                    {
                        // Setting all updated certs in memory when injected
                        _requester.UpdateCertificatesInMemory(message);

                        ProcessWebServiceData(message);
                    }
                    catch (Exception ex)
                    {
                        // Any exception from certificate updating or evaluation replaces the
                        // service's resource with an Unavailable one carrying the exception text;
                        // retry handling is bypassed here, so this status is never softened to the
                        // retry status.
                        _logger.LogError(ex, "Failed to process web service data for {ServiceName}", ws.Name);
                        var resource = new Resource
                        {
                            Name = ws.Name,
                            Description = ws.WebServiceConfiguration.Description ?? string.Empty,
                            CategoryId = CategoryTypeService.WebService.CategoryId,
                            Application = ws.Application.Name,
                            ApplicationDescription = ws.Application.Description ?? string.Empty,
                            StatusCode = ResourceStatusCodeDto.Unavailable,
                            LogText = ex.Message,
                            ErrorCode = 0
                        };

                        AddOrUpdate(resource);
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the service resource from one response, refreshing the certificate resource
        /// first, and stores it with the status after retry handling.
        /// </summary>
        private void ProcessWebServiceData(MonitorUnionType message)
        {
            var ws = message.WebServiceMonitoringType!;
            var serverData = ws.ServerData!;
            var config = ws.WebServiceConfiguration!;

            // The retry key uses the application id, while resources are matched by application
            // name.
            string key = $"{ws.Application.ApplicationId}_{ws.Name}";
            string logText = string.Empty;

            var statusCode = ResourceStatusCodeDto.Ok;
            var resource = new Resource
            {
                Name = ws.Name,
                Description = config.Description ?? string.Empty,
                CategoryId = CategoryTypeService.WebService.CategoryId,
                Application = ws.Application.Name,
                ApplicationDescription = ws.Application.Description ?? string.Empty,
                StatusCode = ResourceStatusCodeDto.Ok,
                LogText = string.Empty,
                ErrorCode = 0
            };

            // Runs before the failure checks, so the certificate resource is refreshed even when
            // the request itself failed, for example with NotFound.
            ProcessCertificateData(message, serverData, config);

            // Full validation runs only when none of the four failure flags is set; otherwise the
            // first set flag in the order MissingCert, Timeout, NotFound picks the error, and the
            // last branch covers InternalError alone.
            if (!serverData.MissingCert && !serverData.InternalError && !serverData.Timeout && !serverData.NotFound)
            {
                // Try to check against ExpectedHttpStatusCodes
                statusCode = ResourceStatusCodeDto.Ok;
                logText = "";

                // A non-null result from the expected-status-code check decides the status by
                // itself, skipping the body and response-time checks.
                var httpResult = WebRequesterHelper.ValidateExpectedHttpStatusCodes(serverData, config);

                if (httpResult is not null)
                {
                    statusCode = httpResult.StatusCode;
                    logText = httpResult.LogText ?? string.Empty;
                }
                else
                {
                    var bodyResult = WebRequesterHelper.ValidateBodyEvaluation(serverData, config);

                    // A body result of Ok, or no result, falls through to the response-time check
                    // instead of ending evaluation.
                    if (bodyResult is not null && bodyResult.StatusCode != ResourceStatusCodeDto.Ok)
                    {
                        statusCode = bodyResult.StatusCode;
                        logText = bodyResult.LogText ?? string.Empty;
                    }
                    else
                    {
                        // When this returns null the status stays Ok with empty text.
                        var perfResult = WebRequesterHelper.ValidateResponseTime(config, ws.WarningAverageResponseTime, ws.ErrorAverageResponseTime, ws.WarningSamplesCount, ws.ErrorSamplesCount);

                        if (perfResult is not null)
                        {
                            statusCode = perfResult.StatusCode;
                            logText = perfResult.LogText ?? string.Empty;
                        }
                    }
                }
            }
            else if (serverData.MissingCert)
            {
                logText = "This connection requires HTTPS, but this configuration has no such endpoint.";
                statusCode = ResourceStatusCodeDto.Critical;

                // Negative ErrorCodes tell the failure kinds apart: -1 internal error, -2 timeout,
                // -3 missing certificate, -4 not found; validated responses keep 0.
                resource.ErrorCode = -3;
            }
            else if (serverData.Timeout)
            {
                // Example: a Request.Timeout of 0 gives 120, which TimeSpan formats as 00:02:00 in
                // the message.
                var awaitTime = config.Request.Timeout > 0 ? config.Request.Timeout : 120; // Default to 120 seconds if not set

                logText = $"Could not get any response from the Web Service within the timeout threshold of {TimeSpan.FromSeconds(awaitTime)}";
                statusCode = ResourceStatusCodeDto.Critical;
                resource.ErrorCode = -2;
            }
            else if (serverData.NotFound)
            {
                logText = "The requested resource was not found on the server.";
                statusCode = ResourceStatusCodeDto.Critical;
                resource.ErrorCode = -4;
            }
            else
            {
                // Reached only when InternalError is set and MissingCert, Timeout and NotFound are
                // not.
                resource.ErrorCode = -1;

                logText = "There is no response from the Web Service. Please enable detailed debug information (Debug) from the remote configuration and check the Diagnostics files";

                // Exception details go only to the log; the resource keeps the generic text above.
                if (serverData.Exception is not null)
                {
                    var errorMessage = $"There is no response from the Web Service ({ws.Name}). Error: {serverData.Exception.Message}.";

                    if (serverData.Exception.InnerException is not null)
                    {
                        errorMessage += serverData.Exception.InnerException.Message;
                    }

                    _logger.LogError(errorMessage);
                }

                // Unavailable rather than Critical, though both are subject to retry masking
                // below.
                statusCode = ResourceStatusCodeDto.Unavailable;
            }

            // Retry logic
            HandleRetryLogic(key, config, ref statusCode, ref logText);

            // Status and text are applied after retry handling, so a masked failure is stored with
            // the retry status.
            resource.StatusCode = statusCode;

            resource.LogText = logText;

            AddOrUpdate(resource);
        }

        /// <summary>
        /// Evaluates only the first certificate of the response and stores it under the Certificate
        /// category with the service's name and application. When no certificates arrive, the stale
        /// certificate resource is removed unless the response had InternalError or Timeout, in
        /// which case it keeps its last state.
        /// </summary>
        private void ProcessCertificateData(MonitorUnionType message, ServerData serverData, WebServiceConfiguration config)
        {
            // Local time, used as the base for both expiry thresholds against NotAfter.
            var now = DateTime.Now; // Local 
            var ws = message.WebServiceMonitoringType!;

            if (serverData.Certificates?.Count > 0)
            {
                // Create a new resource for the certificates
                var resource = new Resource
                {
                    Name = ws.Name,
                    Description = string.Empty,
                    CategoryId = CategoryTypeService.Certificate.CategoryId,
                    Application = ws.Application.Name,
                    ApplicationDescription = ws.Application.Description ?? string.Empty,
                    StatusCode = ResourceStatusCodeDto.Ok,
                    LogText = string.Empty,
                    ErrorCode = 0
                };

                var certificate = serverData.Certificates.First();

                // Validate certificate
                if (certificate.SslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
                {
                    // Any SSL policy error makes the certificate Critical, which also skips the
                    // expiry checks below.
                    resource.StatusCode = ResourceStatusCodeDto.Critical;

                    if (certificate.Errors?.Count > 0)
                    {
                        // LogText starts empty here, so this sets it to the comma-joined error
                        // list.
                        resource.LogText += String.Join(", ", certificate.Errors);
                    }
                    else
                    {
                        resource.LogText = "Invalid certificate";
                    }
                }

                // Error days are tested before warning days, and a threshold of zero or less
                // disables its check. Example: error 7, warning 30 and NotAfter ten days ahead
                // gives Warning with the 30-day text.
                if (resource.StatusCode != ResourceStatusCodeDto.Critical)
                {
                    // Check certificate expiration
                    if (config.Request.HttpsCertificateErrorDays > 0 && certificate.NotAfter < now.AddDays(config.Request.HttpsCertificateErrorDays))
                    {
                        resource.StatusCode = ResourceStatusCodeDto.Critical;
                        resource.LogText = $"The certificate expires in less than {config.Request.HttpsCertificateErrorDays} days";
                    }
                    else if (config.Request.HttpsCertificateWarningDays > 0 && certificate.NotAfter < now.AddDays(config.Request.HttpsCertificateWarningDays))
                    {
                        resource.StatusCode = ResourceStatusCodeDto.Warning;
                        resource.LogText = $"The certificate expires in less than {config.Request.HttpsCertificateWarningDays} days";
                    }
                }

                // Add or update this resource
                AddOrUpdate(resource);
            }
            else if (!serverData.InternalError && !serverData.Timeout)
            {
                // No certificates present in this response - remove any stale certificate resource for this service
                RemoveCertificateResource(ws);
            }
        }

        /// <summary>
        /// Removes the certificate resource for the specified web service, if present.
        /// </summary>
        /// <param name="ws">Monitoring data for the web service whose certificate resource should be removed.</param>
        private void RemoveCertificateResource(WebServiceMonitoringData ws)
        {
            // Matches only the certificate category, leaving the service's own resource in place.
            var removed = Resources.RemoveAll(r =>
                r.Name == ws.Name &&
                r.Application == ws.Application.Name &&
                r.CategoryId == CategoryTypeService.Certificate.CategoryId);

            if (removed > 0)
            {
                _logger.LogDebug("WebServices: Removed Certificate Resource for '{WebServiceName}' (response carried no server certificates)", ws.Name);
            }
        }

        /// <summary>
        /// Masks Critical and Unavailable outcomes while the per-service counter is zero or more,
        /// and lets the real status through after that. Example: RetryCount 2 gives counters 2, 1,
        /// 0 for three consecutive failures, all reported as the retry status, and the fourth
        /// failure, at counter -1, shows its real status. With AllowRetries off, counters are left
        /// untouched.
        /// </summary>
        private void HandleRetryLogic(string key, WebServiceConfiguration config, ref ResourceStatusCodeDto statusCode, ref string logText)
        {
            if (config.Request.AllowRetries)
            {
                if (statusCode == ResourceStatusCodeDto.Critical || statusCode == ResourceStatusCodeDto.Unavailable)
                {
                    // The first failure starts the counter at the configured RetryCount, so a
                    // negative RetryCount means no failure is masked.
                    if (!_retryCounters.ContainsKey(key))
                    {
                        _retryCounters[key] = config.Request.RetryCount; // Initialize retry counter
                    }

                    int retryCount = _retryCounters[key];

                    if (retryCount != -1 && retryCount >= 0)
                    {
                        logText = string.Empty;
                        // RetryStatusCode defaults to Warning; only a Warning result gets the text
                        // Retrying, and any other retry status keeps empty text.
                        statusCode = config.Request.RetryStatusCode.HasValue ? config.Request.RetryStatusCode.Value : ResourceStatusCodeDto.Warning;
                        if (statusCode == ResourceStatusCodeDto.Warning) logText = "Retrying";
                        _retryCounters[key] = retryCount - 1; // Decrement retry counter
                    }
                }
                else
                {
                    // Any status other than Critical or Unavailable, including Warning or Error
                    // from validation, restores the full retry budget.
                    _retryCounters[key] = config.Request.RetryCount; // Reset retry counter
                }
            }
        }

        /// <summary>
        /// Name, application name and category together identify a resource, so a service and its
        /// certificate entry coexist under the same name.
        /// </summary>
        private void AddOrUpdate(Resource resource)
        {
            ArgumentNullException.ThrowIfNull(resource);

            // Add resource to in-memory list of Resource
            Resources.AddOrReplace(resource, r =>
                r.Name == resource.Name &&
                r.Application == resource.Application &&
                r.CategoryId == resource.CategoryId);
        }

        /// <summary>
        /// Removes both the service resource and its certificate resource in one pass.
        /// </summary>
        private void HandleResourceDeletion(WebServiceMonitoringData ws)
        {
            var removed = Resources.RemoveAll(r =>
                r.Name == ws.Name &&
                r.Application == ws.Application.Name &&
                (r.CategoryId == CategoryTypeService.WebService.CategoryId || r.CategoryId == CategoryTypeService.Certificate.CategoryId));

            // Zero removals only log a warning; deleting an unknown service is not treated as an
            // error.
            if (removed == 0)
            {
                _logger.LogWarning("WebServices: Deletion requested, but resource was not found in the list");
            }
            else
            {
                _logger.LogDebug("WebServices: Removed '{WebServiceName}' (resource no longer exists)", ws.Name);
            }
        }
    }
}
