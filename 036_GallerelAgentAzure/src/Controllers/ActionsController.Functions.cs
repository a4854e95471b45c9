/*
 * Exposes HTTP action endpoints for Azure Function resources and API Management services. The
 * Function endpoints cover test invocation, saving per-function thresholds, renewing and deleting
 * function keys, clearing failed executions, and reading run logs and history; the API Management
 * endpoints save logger, certificate-threshold and API settings. Most POST handlers resolve the
 * request's ApplicationName into name parts and subscription settings through
 * AgentHelper.ParseApplicationName, read nested values out of the Data string with ParseDataField,
 * and then choose a service call by CategoryName in a switch expression that throws for
 * unsupported categories. Every handler catches any exception, including those thrown arguments,
 * logs it and returns HTTP 500 with the exception message. The handlers that change state turn an
 * unsuccessful result object into a bad-request response, and on success they invalidate the Azure
 * action cache before wrapping the result with OkExecuteAction.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Extensions;
using Gallerel.Agent.Azure.Services.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Dtos;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.SourceGenerators.ActionControllerBase;
using Gallerel.Agent.Azure.Services;

namespace Gallerel.Agent.Azure.Controllers
{
    public partial class ActionsController : ActionsControllerGenerated
    {
        /// <summary>
        /// Runs a test invocation of a single function and returns a view collection for the UI
        /// rather than an execute-action result. It neither checks a success flag nor invalidates
        /// the cache.
        /// </summary>
        [Route("testfunction_invoke")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> TestFunctionInvoke([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("TestFunction/Invoke action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                // The parsed parts drive the channel and environment lookups below, and a null
                // subscription makes the Function branch throw.
                var (applicationParts, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);

                // Channel and environment are taken only when the name splits into at least three
                // parts; with fewer parts both stay null.
                string? channelName = applicationParts.Length >= 3 ? applicationParts[1] : null;
                string? integrationEnvironment = applicationParts.Length >= 3 ? applicationParts[2] : null;
                // Reads the "data" field out of the request's Data string; the resulting string is
                // the JSON body for the invocation.
                string jsonPayload = ParseDataField(data.Data, "data");

                // Only "Function" is accepted, matched exactly. A missing subscription throws an
                // ArgumentException, which the catch below turns into a 500 rather than a 400.
                object result = data.CategoryName switch
                {
                    "Function" =>
                        subscriptionSettings is not null
                            ? await _functionActionService.GetTestInvokeViewModelAsync(
                                data.ResourceName, data.ApplicationName, string.IsNullOrEmpty(jsonPayload) ? null : jsonPayload)
                            : throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for Function invoke operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the TestFunction/Invoke action.")
                };

                // A result that carries an exception description is rendered as an exception
                // collection instead of the test-invoke view.
                if (TryGetExceptionView(result, out var exceptionType, out var exceptionMessage))
                    return Ok(ReturnExceptionApiCollection(exceptionType!, exceptionMessage!));

                // Builds the UI collection from the result using the "_CommonScripts" group and
                // the "FunctionTestInvoke" template.
                return Ok(BuildApiCollection(result, "_CommonScripts", "FunctionTestInvoke"));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing TestFunction/Invoke action for category '{CategoryName}'", data.CategoryName);
                // The response body is the raw exception message, so argument errors from the
                // switch reach the caller as text.
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Saves monitoring settings for one function: look-back span, clear date, threshold mode,
        /// execution-count and duration limits, and a description, all read from the inner data
        /// payload.
        /// </summary>
        [Route("savespecificfunction")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveSpecificFunction([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("SaveSpecificFunction action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                var (applicationParts, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);

                string? channelName = applicationParts.Length >= 3 ? applicationParts[1] : null;
                string? integrationEnvironment = applicationParts.Length >= 3 ? applicationParts[2] : null;

                // Each setting below is looked up inside the inner "data" field, not in the outer
                // Data string.
                string dataPayload = ParseDataField(data.Data, "data");
                string lookbackTimeSpan = ParseDataField(dataPayload, "lookbackTimeSpan");
                string clearDateTimeUTC = ParseDataField(dataPayload, "clearDateTimeUTC");
                string useGlobalThresholdsRaw = ParseDataField(dataPayload, "useGlobalThresholds");
                // The six limits are parsed independently, so an unparsable warning value does not
                // affect the matching error value.
                int? maxExecutionCountWarning = ParseNullableInt(ParseDataField(dataPayload, "maxExecutionCountWarning"));
                int? maxExecutionCountError = ParseNullableInt(ParseDataField(dataPayload, "maxExecutionCountError"));
                int? minExecutionCountWarning = ParseNullableInt(ParseDataField(dataPayload, "minExecutionCountWarning"));
                int? minExecutionCountError = ParseNullableInt(ParseDataField(dataPayload, "minExecutionCountError"));
                int? durationWarning = ParseNullableInt(ParseDataField(dataPayload, "durationWarning"));
                int? durationError = ParseNullableInt(ParseDataField(dataPayload, "durationError"));
                string description = ParseDataField(dataPayload, "description");
                // The clear date goes through ParseUtcDateTime before it reaches the service,
                // which receives a DateTime? rather than the raw text.
                DateTime? parsedClearDate = ParseUtcDateTime(clearDateTimeUTC);
                bool? parsedUseGlobalThresholds = null;
                // bool.TryParse accepts "true" or "false" in any letter case, so "TRUE" gives
                // true. Any other text, such as "yes" or "1", leaves the value null, which passes
                // "not specified" rather than false to the service.
                if (bool.TryParse(useGlobalThresholdsRaw, out var b)) parsedUseGlobalThresholds = b;

                // Empty look-back and description strings are converted to null before the call,
                // while the other values are passed through as already parsed.
                object result = data.CategoryName switch
                {
                    "Function" =>
                        subscriptionSettings is not null
                            ? await _functionActionService.SaveSpecificAsync(
                                data.ResourceName, integrationEnvironment,
                                subscriptionSettings.SubscriptionId,
                                channelName, string.IsNullOrEmpty(lookbackTimeSpan) ? null : lookbackTimeSpan,
                                parsedClearDate, parsedUseGlobalThresholds,
                                maxExecutionCountWarning, maxExecutionCountError,
                                minExecutionCountWarning, minExecutionCountError,
                                durationWarning, durationError,
                                string.IsNullOrEmpty(description) ? null : description)
                            : throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for SaveSpecificFunction operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveSpecificFunction action.")
                };

                // A FunctionActionResult with Success false becomes a "Bad Settings" bad request.
                // ErrorMessage takes precedence and Message is used only when ErrorMessage is
                // null.
                if (result is Models.Actions.FunctionActionResult r && !r.Success)
                    return BadRequestWithError("Bad Settings", r.ErrorMessage ?? r.Message);

                // The cache is invalidated only after a successful save, so that later reads see
                // the new settings; a failed save returns before this step.
                await InvalidateAzureActionCacheAsync();
                return OkExecuteAction(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing SaveSpecificFunction action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Renews a named function key. The key name comes from the payload field "KeyName" and an
        /// optional explicit value comes from "keyValue".
        /// </summary>
        [Route("renewfunctionkey")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> RenewFunctionKey([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("RenewFunctionKey action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                var (applicationParts, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);

                string? channelName = applicationParts.Length >= 3 ? applicationParts[1] : null;
                string? integrationEnvironment = applicationParts.Length >= 3 ? applicationParts[2] : null;
                string dataPayload = ParseDataField(data.Data, "data");
                string keyName = ParseDataField(dataPayload, "KeyName");
                // The field names differ in case ("KeyName" and "keyValue"), so the UI payload has
                // to use exactly these spellings for the lookups to match.
                string keyValue = ParseDataField(dataPayload, "keyValue");

                object result = data.CategoryName switch
                {
                    "Function" =>
                        subscriptionSettings is not null
                            ? await _functionActionService.RenewKeyAsync(
                                data.ResourceName, integrationEnvironment,
                                subscriptionSettings.SubscriptionId,
                                channelName, keyName, string.IsNullOrEmpty(keyValue) ? null : keyValue)
                            : throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for RenewFunctionKey operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the RenewFunctionKey action.")
                };

                // A failed renewal is reported as "Renew Key Failed" and skips cache invalidation.
                if (result is Models.Actions.FunctionActionResult r && !r.Success)
                    return BadRequestWithError("Renew Key Failed", r.ErrorMessage ?? r.Message);

                await InvalidateAzureActionCacheAsync();
                return OkExecuteAction(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing RenewFunctionKey action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Deletes the function key named by the payload field "KeyName". It follows the same
        /// resolve, dispatch, check and invalidate sequence as the renewal endpoint.
        /// </summary>
        [Route("deletefunctionkey")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> DeleteFunctionKey([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("DeleteFunctionKey action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                var (applicationParts, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);

                string? channelName = applicationParts.Length >= 3 ? applicationParts[1] : null;
                string? integrationEnvironment = applicationParts.Length >= 3 ? applicationParts[2] : null;
                string dataPayload = ParseDataField(data.Data, "data");
                string keyName = ParseDataField(dataPayload, "KeyName");

                // The key name is passed as read, even when it is empty; only the category and the
                // subscription are checked here.
                object result = data.CategoryName switch
                {
                    "Function" =>
                        subscriptionSettings is not null
                            ? await _functionActionService.DeleteKeyAsync(
                                data.ResourceName, integrationEnvironment,
                                subscriptionSettings.SubscriptionId,
                                channelName, keyName)
                            : throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for DeleteFunctionKey operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the DeleteFunctionKey action.")
                };

                // On failure the handler returns before the cache step, so cached key data remains
                // as it was.
                if (result is Models.Actions.FunctionActionResult r && !r.Success)
                    return BadRequestWithError("Delete Key Failed", r.ErrorMessage ?? r.Message);

                await InvalidateAzureActionCacheAsync();
                return OkExecuteAction(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing DeleteFunctionKey action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Clears all failed executions for a function. This endpoint is reachable from both the
        /// "Function" category and the "Function - Failed Execution" category.
        /// </summary>
        [Route("clearallfailedfunctions")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> ClearAllFailedFunctions([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("ClearAllFailedFunctions action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                var (applicationParts, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);

                string? channelName = applicationParts.Length >= 3 ? applicationParts[1] : null;
                string? integrationEnvironment = applicationParts.Length >= 3 ? applicationParts[2] : null;

                // The guarded arms come first: a category matches them only with a resolved
                // subscription and at least three name parts. Otherwise the request falls through
                // to the unguarded arm for the same category, which throws. For example,
                // "Function" with a two-part name throws the resource-ID message.
                object result = data.CategoryName switch
                {
                    "Function - Failed Execution" when subscriptionSettings is not null && applicationParts.Length >= 3 =>
                        await _functionActionService.ClearFailedExecutionsAsync(data.ResourceName, integrationEnvironment, subscriptionSettings.SubscriptionId, channelName),
                    "Function" when subscriptionSettings is not null && applicationParts.Length >= 3 =>
                        await _functionActionService.ClearFailedExecutionsAsync(data.ResourceName, integrationEnvironment, subscriptionSettings.SubscriptionId, channelName),
                    "Function" =>
                        throw new ArgumentException("Invalid ApplicationName: unable to parse Azure resource ID for ClearAllFailedFunctions operation."),
                    "Function - Failed Execution" =>
                        throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for ClearAllFailedFunctions operation."),
                    _ =>
                        throw new ArgumentException($"Category '{data.CategoryName}' does not support the ClearAllFailedFunctions action.")
                };

                // An unsuccessful clear is reported as "Clear Failed Executions Failed" and leaves
                // the cache untouched.
                if (result is Models.Actions.FunctionActionResult r && !r.Success)
                    return BadRequestWithError("Clear Failed Executions Failed", r.ErrorMessage ?? r.Message);

                await InvalidateAzureActionCacheAsync();
                return OkExecuteAction(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing ClearAllFailedFunctions action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// A GET endpoint that takes its values from the query string instead of a JSON body. The
        /// page value defaults to 1 when it is omitted.
        /// </summary>
        [Route("getfunctionrunlog")]
        [HttpGet]
        public async Task<ActionResult<ApiCollectionDto>> GetFunctionRunLog(
            string resourceName,
            string categoryName,
            string applicationName,
            string operationId,
            string invocationId,
            int page = 1)
        {
            try
            {
                _logger.LogInformation("GetFunctionRunLog action requested for category '{CategoryName}', resource '{ResourceName}'",
                    categoryName, resourceName);

                // Both function categories share the same run-log lookup. The raw applicationName
                // is passed to the service, so no subscription check happens in this handler.
                object result = categoryName switch
                {
                    "Function" or
                    "Function - Failed Execution" =>
                        await _functionActionService.GetRunLogAsync(resourceName, applicationName, operationId, invocationId, page),
                    _ => throw new ArgumentException($"Category '{categoryName}' does not support the GetFunctionRunLog action.")
                };

                // A read-only lookup: there is no success check and no cache invalidation.
                return OkExecuteAction(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing GetFunctionRunLog action for category '{CategoryName}'", categoryName);
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Returns a page of execution history, either the full history of a function or only its
        /// failed executions, chosen by category.
        /// </summary>
        [Route("functionhistoryonsync")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> FunctionHistoryOnSync([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("FunctionHistoryOnSync action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                // Parse data JSON for pagination / look-back params
                string dataPayload = ParseDataField(data.Data, "data");
                // A page value that does not parse falls back to 1. For example, "abc" gives 1 and
                // "3" gives 3; a parsed "0" or a negative number is passed through unchanged.
                int page = int.TryParse(ParseDataField(dataPayload, "page"), out int parsedPage) ? parsedPage : 1;
                string lookbackRaw = ParseDataField(dataPayload, "lookBackInterval");
                // isNotLimited is true only when the field parses and equals true; missing or
                // malformed text counts as false.
                bool isNotLimitedRaw = bool.TryParse(ParseDataField(dataPayload, "isNotLimited"), out var noLimit) && noLimit;

                // Computed before the switch so the collection builder knows which history layout
                // to produce.
                bool isFailedExecutionHistory = "Function - Failed Execution".Equals(data.CategoryName, StringComparison.OrdinalIgnoreCase);

                // Casting the first arm to object gives the switch expression a common type,
                // because the two branches return different view-model types and var has no target
                // type.
                var result = data.CategoryName switch
                {
                    "Function - Failed Execution" =>
                        (object)await GetFunctionFailedExecutionHistoryViewModelAsync(
                            data.ResourceName, data.ApplicationName, lookbackRaw, page, isNotLimitedRaw),
                    "Function" =>
                        await GetFunctionHistoryViewModelAsync(
                            data.ResourceName, data.ApplicationName,
                            new FHPaginationParameters { Page = page, LookBackInterval = ParseNullableInt(lookbackRaw) }),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the FunctionHistoryOnSync action.")
                };

                // The result is wrapped as a view collection with Ok, not with OkExecuteAction.
                return Ok(CreateFunctionHistoryApiCollection(result, isFailedExecutionHistory));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing FunctionHistoryOnSync action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Saves the logger configuration of an API Management service. The request's Data string
        /// is forwarded whole as the configuration JSON.
        /// </summary>
        [Route("saveapimanagementserviceloggerconfiguration")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveAPIManagementServiceLoggerConfiguration([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("SaveAPIManagementServiceLoggerConfiguration action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                var (applicationParts, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);

                // applicationParts: [1]=channelName, [2]=serviceName
                string channelName = applicationParts.Length > 1 ? applicationParts[1] : string.Empty;
                // A missing subscription becomes an empty string here, and the blank check in the
                // switch turns it into an ArgumentException.
                string subscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty;

                // When categoryName is the service type itself,
                // data.ResourceName IS the service name.
                string serviceName = string.Equals(data.CategoryName, "API Management Service", StringComparison.OrdinalIgnoreCase)
                    ? data.ResourceName
                    : applicationParts.Length > 2 ? applicationParts[2] : string.Empty;

                // Unlike the other handlers, this one does not read a nested "data" field. A null
                // Data becomes an empty string before being passed on.
                string jsonConfig = data.Data ?? string.Empty;

                // Both the logger category and the service category are accepted. In either case
                // the service name was resolved above, from ResourceName or from the third name
                // part.
                object result = data.CategoryName switch
                {
                    "API Management Service - Logger" or
                    "API Management Service" =>
                        !string.IsNullOrWhiteSpace(subscriptionId)
                            ? await _apiManagementActionService.SaveLoggerConfigAsync(serviceName, subscriptionId, channelName, jsonConfig)
                            : throw new ArgumentException($"Could not resolve subscription from ApplicationName '{data.ApplicationName}' for SaveAPIManagementServiceLoggerConfiguration operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveAPIManagementServiceLoggerConfiguration action.")
                };

                // Failure is detected through ApiManagementTestResult rather than
                // FunctionActionResult, and a failed save skips cache invalidation.
                if (result is Models.Actions.ApiManagementTestResult r && !r.Success)
                    return BadRequestWithError("Bad Settings", r.ErrorMessage ?? r.Message);

                await InvalidateAzureActionCacheAsync();
                return OkExecuteAction(result);
            }
            catch (Exception ex)
            {
                // This log entry does not include the category name, unlike the function handlers.
                _logger.LogError(ex, "Error executing SaveAPIManagementServiceLoggerConfiguration");
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Saves certificate expiry thresholds for an API Management service. The warning and error
        /// limits and the description are read from the inner data payload.
        /// </summary>
        [Route("saveapicertificatethresholds")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveApiCertificateThresholds([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("SaveApiCertificateThresholds action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                var (applicationParts, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
                // Missing parts become empty strings rather than null, so a one-part name yields
                // an empty channel and an empty service name.
                string channelName = applicationParts.Length > 1 ? applicationParts[1] : string.Empty;
                string serviceName = applicationParts.Length > 2 ? applicationParts[2] : string.Empty;
                string subscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty;

                string dataPayload = ParseDataField(data.Data, "data");
                int? warningLimit = ParseNullableInt(ParseDataField(dataPayload, "warningLimit"));
                int? errorLimit = ParseNullableInt(ParseDataField(dataPayload, "errorLimit"));
                // The description is forwarded as read; unlike the function handlers, an empty
                // value is not turned into null.
                string? description = ParseDataField(dataPayload, "description");

                // Only the certificate category is accepted, and it requires a non-blank
                // subscription ID.
                object result = data.CategoryName switch
                {
                    "API Management Service - Certificate" =>
                        !string.IsNullOrWhiteSpace(subscriptionId)
                            ? await _apiManagementActionService.SaveCertificateThresholdsAsync(
                                serviceName, subscriptionId, channelName,
                                warningLimit, errorLimit, description)
                            : throw new ArgumentException($"Could not resolve subscription from ApplicationName '{data.ApplicationName}' for SaveApiCertificateThresholds operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveApiCertificateThresholds action.")
                };

                // A failed threshold save returns "Bad Settings" before the cache step.
                if (result is Models.Actions.ApiManagementTestResult r && !r.Success)
                    return BadRequestWithError("Bad Settings", r.ErrorMessage ?? r.Message);

                await InvalidateAzureActionCacheAsync();
                return OkExecuteAction(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing SaveApiCertificateThresholds");
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Saves one API of an API Management service. ResourceName identifies the API and the
        /// service name is resolved below.
        /// </summary>
        [Route("saveapimanagementserviceapi")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveAPIManagementServiceAPI([FromBody] ActionPostRequestDto data)
        {
            try
            {
                _logger.LogInformation("SaveAPIManagementServiceAPI action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                var (applicationParts, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
                string channelName = applicationParts.Length > 1 ? applicationParts[1] : string.Empty;
                string serviceName = applicationParts.Length > 2 ? applicationParts[2] : string.Empty;
                string subscriptionId = subscriptionSettings?.SubscriptionId ?? string.Empty;

                // ServiceName may be overridden from the UI data payload
                string dataPayload = ParseDataField(data.Data, "data");
                // The inner "data" field is read and then searched for "ServiceName", so a
                // non-blank override only comes through when that field holds JSON with a
                // "ServiceName"; any other shape leaves the service name taken from ApplicationName.
                string fallbackName = ParseDataField(dataPayload, "ServiceName");
                // For example, if the name parts yield "svcA" and the payload's ServiceName is
                // "svcB", "svcB" is used; a blank or whitespace ServiceName keeps "svcA".
                string effectiveServiceName = string.IsNullOrWhiteSpace(fallbackName) ? serviceName : fallbackName;

                // The error texts in this switch and in the catch refer to the operation as
                // SaveApimApi.
                object result = data.CategoryName switch
                {
                    "API Management Service - API" =>
                        !string.IsNullOrWhiteSpace(subscriptionId)
                            ? await _apiManagementActionService.SaveApiAsync(data.ResourceName, effectiveServiceName, subscriptionId, channelName)
                            : throw new ArgumentException($"Could not resolve subscription from ApplicationName '{data.ApplicationName}' for SaveApimApi operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveApimApi action.")
                };

                // A failed API save returns "Save Failed" and skips cache invalidation.
                if (result is Models.Actions.ApiManagementTestResult r && !r.Success)
                    return BadRequestWithError("Save Failed", r.ErrorMessage ?? r.Message);

                await InvalidateAzureActionCacheAsync();
                return OkExecuteAction(result);
            }
            catch (Exception ex)
            {
                // As in the other API Management handlers, the exception is logged without the
                // category, and its message becomes the 500 response body.
                _logger.LogError(ex, "Error executing SaveApimApi");
                return StatusCode(500, ex.Message);
            }
        }
    }
}
