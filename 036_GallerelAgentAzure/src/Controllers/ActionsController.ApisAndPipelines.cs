/*
 * Implements Azure agent action endpoints on the partial ActionsController: deleting API
 * Management APIs and loggers, invoking an API Management API, sending an Event Hub message,
 * running Application Insights Kusto queries, and rerunning, ignoring failed runs of, or listing
 * the history of Data Factory pipelines. Each action logs the request and splits ApplicationName
 * into display-name segments and a configured subscription through AgentHelper. It reads extra
 * inputs from the Data bag with ParseDataField, then picks a service call by exact CategoryName
 * match in a switch expression whose fallback arms throw. A result that reports failure becomes a
 * 400 through BadRequestWithError. The delete, invoke, send, rerun and ignore actions then call
 * InvalidateAzureActionCacheAsync before OkExecuteAction, while the query and history actions
 * build an ApiCollectionDto with Ok. Any exception, including the ArgumentExceptions from the
 * switch fallbacks, is logged and returned as a 500 carrying its message.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Services.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent;
using Gallerel.SourceGenerators;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.Azure.Controllers;

/// <summary>
/// Actions Controller - Agent actions when clicking a resource service icon or other related actions.
/// </summary>
/// <remarks>Configure actions in Gallerel.Monitor administration tool.</remarks>
public partial class ActionsController : ActionsControllerGenerated
{
    #region Partial Agent Actions

    /// <summary>
    /// Executes the DeleteSpecificApi action.
    /// </summary>
    /// <param name="data"><see cref="ActionPostRequestDto"/></param>
    /// <returns><see cref="ApiCollectionDto"/> with the results.</returns>
    [Route("deletespecificapi")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> DeleteSpecificApi([FromBody] ActionPostRequestDto data)
    {
        // The try covers the whole action, so the ArgumentExceptions thrown by the switch arms
        // below also end in the catch block as a 500, not a 400.
        try
        {
            _logger.LogInformation("DeleteSpecificApi action requested for category '{CategoryName}', resource '{ResourceName}'", data.CategoryName, data.ResourceName);

            // The returned subscription may be null, which is why the next lines use
            // null-conditional access and fall back to empty strings.
            var (displayNameParts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings, createPlaceholderSubscriptionForResourceId: false);
            // Takes the second segment when at least two exist; with a one-segment ApplicationName
            // this is empty and is still passed on to the service unchanged.
            var resourceGroupName = displayNameParts.Length > 1 ? displayNameParts[1] : string.Empty;

            // ResourceName for this action = Management API display name
            var managementApiName = data.ResourceName;

            // subscriptionId resolved from subscription display name
            var subscriptionId = subscription?.SubscriptionId ?? string.Empty;

            // Read apiName (ExternalId) from custom data bag field
            var apiName = ParseDataField(data.Data, "apiName", "");

            // An arm's guard only lets the service run when a subscription id was found; the same
            // category without one falls to the next arm and throws, and every other category
            // throws from the discard arm.
            object result = data.CategoryName switch
            {
                "API Management Service" when !string.IsNullOrWhiteSpace(subscriptionId) =>
                    await _apiManagementActionService.DeleteApiAsync(apiName, managementApiName, subscriptionId, resourceGroupName),
                "API Management Service" => throw new ArgumentException($"Could not resolve subscription from ApplicationName '{data.ApplicationName}' for DeleteSpecificApi operation."),
                _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the DeleteSpecificApi action.")
            };

            // Return 400 on failure instead of 500
            if (result is ApiManagementTestResult apimFail && !apimFail.Success)
            {
                // ErrorMessage is preferred; Message is used only when ErrorMessage is null.
                // Returning here skips the cache invalidation below.
                return BadRequestWithError("Delete Failed", apimFail.ErrorMessage ?? apimFail.Message);
            }

            // Cache invalidation runs only after a result that did not report failure, and it is
            // awaited before the response is built.
            await InvalidateAzureActionCacheAsync();
            // The result is returned as is; unlike Delete, it is not projected into an anonymous
            // object.
            return OkExecuteAction(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error executing DeleteSpecificApi");

            // Only the exception message reaches the caller; the full exception is logged above.
            return StatusCode((int)HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    /// <summary>
    /// Executes the Delete action.
    /// </summary>
    /// <param name="data"><see cref="ActionPostRequestDto"/></param>
    /// <returns><see cref="ApiCollectionDto"/> with the results.</returns>
    [Route("delete")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> Delete([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("Delete action requested for category '{CategoryName}', resource '{ResourceName}'", data.CategoryName, data.ResourceName);

            // Here the second segment is treated as the subscription display name and the third as
            // the management API name; both must be non-blank for the logger arm to run.
            var (displayNameParts, configSubscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings, createPlaceholderSubscriptionForResourceId: false);
            // Missing segments become empty strings, which the switch guard then rejects.
            var subscriptionDisplayName = displayNameParts.Length > 1 ? displayNameParts[1] : string.Empty;
            // Example: an ApplicationName that yields three segments A, B and C gives
            // subscriptionDisplayName B and managementApiDisplayName C; one that yields only two
            // leaves C empty, and the logger arm throws.
            var managementApiDisplayName = displayNameParts.Length > 2 ? displayNameParts[2] : string.Empty;

            // 3-part Application consumed: {SubscriptionDisplayName}/{ManagementApiDisplayName}/{ResourceDisplayName}
            object deleteResult = data.CategoryName switch
            {
                "API Management Service - Logger" when configSubscription is not null && !string.IsNullOrWhiteSpace(subscriptionDisplayName) && !string.IsNullOrWhiteSpace(managementApiDisplayName) =>
                    await _apiManagementActionService.DeleteLoggerAsync(data.ResourceName, managementApiDisplayName, configSubscription.SubscriptionId, subscriptionDisplayName),
                "API Management Service - Logger" => throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription, resource group, or service name from display-name 3-part Application for API Management Logger delete operation."),
                _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the Delete action.")
            };

            // The failure check applies only when the service returns an ApiManagementTestResult;
            // any other type skips it and is treated as success.
            if (deleteResult is ApiManagementTestResult apimDelete && !apimDelete.Success)
            {
                return BadRequestWithError("Delete Failed", apimDelete.ErrorMessage ?? apimDelete.Message);
            }

            // Awaited before the projection below, so cache invalidation finishes before the
            // response is written.
            await InvalidateAzureActionCacheAsync();

            // The projection turns a null ErrorMessage into an empty string and keeps only these
            // six properties; any other result type passes through untouched.
            object apiResult = deleteResult is ApiManagementTestResult apmRec
                ? new { apmRec.Success, apmRec.Message, ErrorMessage = apmRec.ErrorMessage ?? string.Empty, apmRec.ApiName, apmRec.ServiceName, apmRec.Timestamp }
                : deleteResult;

            return OkExecuteAction(apiResult);
        }
        catch (Exception ex)
        {
            // The category is logged with the error, so unsupported-category failures can be told
            // apart in the log.
            _logger.LogError(ex, "Error executing Delete action for category '{CategoryName}'", data.CategoryName);

            return StatusCode((int)HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    /// <summary>
    /// Executes the TestApiInvoke action.
    /// </summary>
    /// <param name="data"><see cref="ActionPostRequestDto"/></param>
    /// <returns><see cref="ApiCollectionDto"/> with the results.</returns>
    [Route("testapi_invoke")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> TestApiInvoke([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("TestApiInvoke action requested for category '{CategoryName}', resource '{ResourceName}'", data.CategoryName, data.ResourceName);

            // The configured subscription must be non-null for the invoke arm; the second segment
            // is only passed on to the service.
            var (displayNameParts, configSubscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings, createPlaceholderSubscriptionForResourceId: false);
            var subscriptionDisplayName = displayNameParts.Length > 1 ? displayNameParts[1] : string.Empty;
            // The third segment is sent as the service's resource group name and must be
            // non-blank, or the API arm throws.
            var resourceGroupName = displayNameParts.Length > 2 ? displayNameParts[2] : string.Empty;
            // The raw "data" field from the bag is passed to InvokeApiAsync as the run payload; an
            // absent field gives the empty default.
            var apiRunData = ParseDataField(data.Data, "data", "");

            // 3-part Application consumed: {SubscriptionDisplayName}/{ResourceGroup (Service display name)}/{ApiDisplayName}
            object result = data.CategoryName switch
            {
                "API Management Service - API" when configSubscription is not null && !string.IsNullOrWhiteSpace(resourceGroupName) =>
                    await _apiManagementActionService.InvokeApiAsync(data.ResourceName, resourceGroupName, configSubscription.SubscriptionId, subscriptionDisplayName, apiRunData),
                "API Management Service - API" => throw new ArgumentException($"Could not resolve subscription or service from ApplicationName '{data.ApplicationName}' for TestApiInvoke operation. Expected '{{SubscriptionDisplayName}}/{{ResourceGroup}}/{{ServiceName}}'."),
                _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the TestApiInvoke action.")
            };

            // There is no Success check in this action, so whatever InvokeApiAsync returns is
            // followed by cache invalidation and a 200 through OkExecuteAction.
            await InvalidateAzureActionCacheAsync();
            return OkExecuteAction(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error executing TestApiInvoke");

            // A failed invocation that throws returns 500 here, while a non-throwing result is
            // always reported through the OK path above.
            return StatusCode((int)HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    /// <summary>
    /// Executes the SendToEventHub action.
    /// </summary>
    /// <param name="data"><see cref="ActionPostRequestDto"/></param>
    /// <returns><see cref="ApiCollectionDto"/> with the results.</returns>
    [Route("sendtoeventhub")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> SendToEventHub([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("SendToEventHub action requested for category '{CategoryName}', resource '{ResourceName}'", data.CategoryName, data.ResourceName);

            // Parse application name: {SubscriptionDisplayName}/{ResourceGroupDisplayName}/{NamespaceDisplayName}
            var (displayNameParts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings, createPlaceholderSubscriptionForResourceId: false);
            // The third segment is the Event Hub namespace display name and must be non-blank for
            // the send arm.
            var namespaceDisplayName = displayNameParts.Length > 2 ? displayNameParts[2] : string.Empty;
            // The second segment is passed as the resource group without checking; an empty value
            // still reaches SendMessageAsync.
            var resourceGroupName = displayNameParts.Length > 1 ? displayNameParts[1] : string.Empty;

            // Read test data from custom field
            var messageBody = ParseDataField(data.Data, "body", "");
            // This check runs before the category switch, so an empty body returns 400 even for a
            // category this action does not support.
            if (string.IsNullOrEmpty(messageBody))
            {
                return BadRequestWithError("Input data is incorrect", "Please provide valid message content. Message body should not be empty");
            }

            // The result here is typed, not object, so Success can be read directly below with no
            // type pattern.
            var eventHubResult = data.CategoryName switch
            {
                "Event Hub" when subscription is not null && !string.IsNullOrWhiteSpace(namespaceDisplayName) =>
                    await _eventHubActionService.SendMessageAsync(namespaceDisplayName, data.ResourceName, subscription.SubscriptionId, resourceGroupName, messageBody),
                "Event Hub" => throw new ArgumentException($"Invalid ApplicationName for SendToEventHub operation."),
                _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SendToEventHub action.")
            };

            // Return 400 on failure instead of 500
            if (!eventHubResult.Success)
            {
                // A send that reports failure returns 400 and skips cache invalidation.
                return BadRequestWithError("Send Failed", eventHubResult.ErrorMessage ?? eventHubResult.Message);
            }

            await InvalidateAzureActionCacheAsync();

            // Success failures have already returned, so this payload always has Success true and
            // IsError false; a null ErrorMessage becomes an empty string.
            return OkExecuteAction(new
            {
                Success = eventHubResult.Success,
                IsError = !eventHubResult.Success,
                Message = eventHubResult.Message,
                ErrorMessage = eventHubResult.ErrorMessage ?? string.Empty,
                eventHubResult.NamespaceName,
                eventHubResult.EventHubName,
                eventHubResult.Timestamp
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error executing SendToEventHub");

            // Unsupported categories and unresolved namespaces surface here as a 500 with the
            // ArgumentException message.
            return StatusCode((int)HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    /// <summary>
    /// Opens the SelectQueryToExecute action page (maps to ExecuteKustoQuery).
    /// </summary>
    /// <param name="resourceName"><see cref="string" />.</param>
    /// <param name="categoryName"><see cref="string" />.</param>
    /// <param name="applicationName"><see cref="string" />.</param>
    /// <returns><see cref="Task{T}" /> where T is <see cref="Microsoft.AspNetCore.Mvc.ActionResult{T}" />. An async <see cref="ApiCollectionDto" />.</returns>
    [Route("selectaiquerytoexecute")]
    [HttpGet]
    public Task<ActionResult<ApiCollectionDto>> SelectAIQueryToExecute(string resourceName, string categoryName, string applicationName) =>
        ExecuteKustoQuery(new ActionPostRequestDto
        {
            ResourceName = resourceName,
            CategoryName = categoryName,
            ApplicationName = applicationName
        });

    /// <summary>
    /// Executes the ExecuteKustoQuery action.
    /// </summary>
    /// <param name="data"><see cref="ActionPostRequestDto"/> Primary category: Application Insights.</param>
    /// <returns><see cref="ApiCollectionDto"/> with the results.</returns>
    [Route("executekustoquery")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> ExecuteKustoQuery([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("ExecuteKustoQuery action requested for category '{CategoryName}', resource '{ResourceName}'", data.CategoryName, data.ResourceName);

            // The category is checked before the ApplicationName is parsed, so an unsupported
            // category never reaches the subscription lookup.
            if (data.CategoryName != "Application Insights")
            {
                throw new ArgumentException($"Category '{data.CategoryName}' does not support the ExecuteKustoQuery action.");
            }

            var (displayNameParts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings, createPlaceholderSubscriptionForResourceId: false);
            // The second segment is used as the resource group for QueryAsync; it may be empty
            // when fewer segments exist.
            var resourceGroupName = displayNameParts.Length > 1 ? displayNameParts[1] : string.Empty;
            // The first segment is used only in the error message below.
            var subscriptionDisplayName = displayNameParts.Length > 0 ? displayNameParts[0] : string.Empty;

            if (subscription is null)
            {
                // Thrown inside the try, so a missing subscription is returned as a 500 with this
                // message.
                throw new ArgumentException($"No subscription found matching display name '{subscriptionDisplayName}' in ApplicationName '{data.ApplicationName}' for ExecuteKustoQuery.");
            }

            // When this nested "data" field is non-empty, both query fields below are read only
            // from it.
            var applicationInsightsData = ParseDataField(data.Data, "data", "");

            // Try nested KustoActionFormData payload first, then direct fields.
            var queryName = !string.IsNullOrWhiteSpace(applicationInsightsData) ? ParseDataField(applicationInsightsData, "queryName", "") : ParseDataField(data.Data, "queryName", "");
            // The two sources are not merged: with a non-empty nested "data" that lacks
            // queryScope, a top-level queryScope is ignored and the scope is empty.
            var queryScope = !string.IsNullOrWhiteSpace(applicationInsightsData) ? ParseDataField(applicationInsightsData, "queryScope", "") : ParseDataField(data.Data, "queryScope", "");

            // The view model is loaded before branching because both the list response and the
            // result response copy it; it receives the full ApplicationName, not the parsed
            // segments.
            var viewModel = await _applicationInsightsActionService.GetQueriesViewModelAsync(data.ResourceName, data.ApplicationName ?? string.Empty, queryScope);

            // A blank queryName selects the list mode, which runs no query and returns only the
            // view model plus status flags.
            if (string.IsNullOrWhiteSpace(queryName))
            {
                // No QueryName → return the available queries.
                var view = new Dictionary<string, object?>(StringComparer.Ordinal);

                // Reflection copies each public instance property of the view model by name; the
                // ordinal comparer makes keys case-sensitive.
                foreach (var prop in viewModel.GetType().GetProperties())
                {
                    view[prop.Name] = prop.GetValue(viewModel);
                }

                // These flags are written after the copy, so they overwrite any view model
                // property with the same name.
                view["IsSuccess"] = true;
                view["IsError"] = false;
                view["StatusOk"] = true;
                view["Message"] = "Application Insights queries loaded successfully";

                // The response is built with Ok directly, not OkExecuteAction, and there is no
                // cache invalidation in either branch of this action.
                return Ok(BuildApiCollection(view,
                    ["_CommonScripts", "Application Insights_Queries"]));
            }

            // The fifth argument is always null here; queryScope is the same value that was given
            // to GetQueriesViewModelAsync.
            var queryResult = await _applicationInsightsActionService.QueryAsync(data.ResourceName, subscription.SubscriptionId, resourceGroupName, queryName, null, queryScope);
            if (!queryResult.Success)
            {
                // A failed query returns 400 with ErrorMessage, or Message when ErrorMessage is
                // null; the view model is discarded.
                return BadRequestWithError("Execute Kusto Query Failed", queryResult.ErrorMessage ?? queryResult.Message);
            }

            // Zero rows gives an empty Tables array even if columns were returned; otherwise there
            // is exactly one table.
            var tables = queryResult.Rows.Count > 0
                ? new[]
                {
                    new
                    {
                        // Example: columns a and b with two rows give Columns [{Name:a},{Name:b}]
                        // and Rows as two arrays, each turned into an array from its row.
                        TableName = "PrimaryResult",
                        Columns = queryResult.Columns.Select(c => new { Name = c }).ToArray(),
                        Rows = queryResult.Rows.Select(r => r.ToArray()).ToArray()
                    }
                }
                : Array.Empty<object>();

            // Same reflection copy as the list branch, so the query result is returned next to the
            // available queries.
            var vm = new Dictionary<string, object?>(StringComparer.Ordinal);

            foreach (var prop in viewModel.GetType().GetProperties())
            {
                vm[prop.Name] = prop.GetValue(viewModel);
            }

            // IsResponse is set only in this branch, so a consumer can tell executed-query results
            // apart from the plain query list.
            vm["IsResponse"] = true;
            vm["IsSuccess"] = true;
            vm["IsError"] = false;
            vm["StatusOk"] = true;
            // KustoQueryName and LastCommand both hold the query name as it was submitted.
            vm["KustoQueryName"] = queryName;
            vm["LastCommand"] = queryName;
            vm["Message"] = queryResult.Message;
            // Assigned last, so Tables overwrites any view model property of that name.
            vm["Tables"] = tables;

            return Ok(BuildApiCollection(vm,
                ["_CommonScripts", "Application Insights_Queries"]));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error executing ExecuteKustoQuery");

            return StatusCode((int)HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    /// <summary>
    /// Executes the DataFactoryPipeline/Rerun action.
    /// </summary>
    /// <param name="data"><see cref="ActionPostRequestDto"/> Primary category: Data Factory Pipeline.</param>
    /// <returns><see cref="ApiCollectionDto"/> with the results.</returns>
    [Route("datafactory_pipeline_rerun")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> DataFactoryPipelineRerun([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("DataFactory_Pipeline_Rerun action requested for category '{CategoryName}', resource '{ResourceName}'", data.CategoryName, data.ResourceName);

            // Parse application name: {SubscriptionDisplayName}/{ResourceGroup}/{FactoryDisplayName}
            AgentHelper.SplitApplicationName(data.ApplicationName ?? string.Empty, out var subscriptionDisplayName, out var resourceGroupName, out var resourceDisplayName);
            // The subscription comes from AgentHelper.GetSubscription using the third out value; a
            // null result makes the pipeline arm throw.
            var subscription = AgentHelper.GetSubscription(resourceDisplayName, _agentSettings);

            // RunId entered by user in the rerun form popup.
            var runId = ParseDataField(data.Data, "RunId", "");

            // Parse optional rerun flags from form popup checkboxes (default both to false if absent).
            var recoveryModeStr = ParseDataField(data.Data, "IsRecoveryMode", "");
            // A failed parse leaves false: "True" and "true" give true, while "1", "yes" or an
            // absent field give false.
            bool.TryParse(recoveryModeStr, out var isRecoveryMode);
            var startFromFailureStr = ParseDataField(data.Data, "StartFromFailure", "");
            // Same rule as IsRecoveryMode; each flag is parsed on its own.
            bool.TryParse(startFromFailureStr, out var startFromFailure);

            // Primary: Data Factory Pipeline — Run (rerun an existing run by RunId)
            var result = data.CategoryName switch
            {
                "Data Factory Pipeline" when subscription is not null =>
                    await _dataFactoryActionService.RerunPipelineAsync(data.ResourceName, runId, resourceGroupName, subscription, subscriptionDisplayName, isRecoveryMode, startFromFailure),

                "Data Factory Pipeline" => throw new ArgumentException($"Invalid ApplicationName: unable to parse Azure resource for DataFactoryPipeline/Rerun operation."),
                _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the DataFactoryPipeline/Rerun action.")
            };

            // Only a DataFactoryActionResult is checked for failure; the run id is passed
            // unvalidated, so an empty one is left to the service to reject.
            if (result is DataFactoryActionResult dfRerunFail && !dfRerunFail.Success)
            {
                return BadRequestWithError("Rerun Failed", dfRerunFail.ErrorMessage ?? dfRerunFail.Message);
            }

            // Cache invalidation runs only for a rerun that did not report failure.
            await InvalidateAzureActionCacheAsync();
            return OkExecuteAction(result);
        }
        catch (Exception ex)
        {
            // The category is included in the error log because both argument failures and service
            // exceptions land here.
            _logger.LogError(ex, "Error executing DataFactoryPipeline/Rerun action for category '{CategoryName}'", data.CategoryName);

            return StatusCode((int)HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    /// <summary>
    /// Executes the DataFactoryPipeline/IgnorePreviousFailedRuns action.
    /// </summary>
    /// <param name="data"><see cref="ActionPostRequestDto"/> Data: optional UTC start time in JSON form field <c>data</c>.</param>
    [Route("dataFactory_pipeline_ignorepreviousfailedruns")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> DataFactoryPipelineIgnorePreviousFailedRuns([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("DataFactoryPipeline/IgnorePreviousFailedRuns action requested for category '{CategoryName}', resource '{ResourceName}'", data.CategoryName, data.ResourceName);

            // The three out values come from the ApplicationName, or from an empty string when it
            // is null.
            AgentHelper.SplitApplicationName(data.ApplicationName ?? string.Empty, out var subscriptionDisplayName, out var resourceGroupName, out var resourceDisplayName);
            // Resolved the same way as in the rerun action; a null subscription makes the
            // failed-run arm throw.
            var subscription = AgentHelper.GetSubscription(resourceDisplayName, _agentSettings);

            // Optional time window from the popup form field "data".
            var jsonPayload = ParseDataField(data.Data, "data", "");
            // When the nested "data" payload is empty, fromUtc may be null, and the service
            // receives no start time.
            DateTime? fromUtc = ParseUtcDateTime(jsonPayload);

            // This action accepts only the failed-run category, unlike rerun, which accepts only
            // the pipeline category.
            var result = data.CategoryName switch
            {
                "Data Factory Pipeline - Failed Run" when subscription is not null =>
                    await _dataFactoryActionService.IgnoreFailedRunsAsync(data.ResourceName, resourceGroupName, subscription, subscriptionDisplayName, fromUtc),

                "Data Factory Pipeline - Failed Run" => throw new ArgumentException($"Invalid ApplicationName: unable to parse Azure resource for DataFactoryPipeline/IgnoreFailedRuns operation."),
                _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the DataFactoryPipeline/IgnoreFailedRuns action.")
            };

            if (result is DataFactoryActionResult dfIgnoreFail && !dfIgnoreFail.Success)
            {
                // A reported failure returns 400 and skips cache invalidation.
                return BadRequestWithError("Ignore Failed", dfIgnoreFail.ErrorMessage ?? dfIgnoreFail.Message);
            }

            // Awaited before OkExecuteAction, so the cache is cleared before the 200 is sent.
            await InvalidateAzureActionCacheAsync();
            return OkExecuteAction(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error executing DataFactoryPipeline/IgnoreFailedRuns action for category '{CategoryName}'", data.CategoryName);

            return StatusCode((int)HttpStatusCode.InternalServerError, ex.Message);
        }
    }

    /// <summary>
    /// Executes the DataFactoryPipeline/HistoryOnSync action.
    /// </summary>
    /// <param name="data"><see cref="ActionPostRequestDto"/> Primary category: Data Factory Pipeline.</param>
    /// <returns><see cref="ApiCollectionDto"/> with the results.</returns>
    [Route("datafactory_pipeline_historyonsync")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> DataFactoryPipelineHistoryOnSync([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("DataFactoryPipeline/HistoryOnSync action requested for category '{CategoryName}', resource '{ResourceName}'", data.CategoryName, data.ResourceName);

            // Read the show-history sub-form submission (the "data" custom field).
            // Each key is parsed individually.
            var dataJson = ParseDataField(data.Data, "data", "");
            // A missing or non-numeric Page gives 1; "0" or a negative number passes through as
            // given, with no clamping.
            var page = int.TryParse(ParseDataField(dataJson, "Page", ""), out var parsedPage) ? parsedPage : 1;
            // Both a missing and an unparsable RunStatus give -1, because the default text "-1"
            // itself parses to -1.
            var runStatus = int.TryParse(ParseDataField(dataJson, "RunStatus", "-1"), out var parsedRunStatus) ? parsedRunStatus : -1;
            // LookBackInterval stays null unless the field holds an integer, so "abc" and an
            // absent field both give null.
            int? lookBackInterval = int.TryParse(ParseDataField(dataJson, "LookBackInterval", ""), out var li) ? li : null;

            var parameters = new Gallerel.Agent.Azure.Templates.AdditionalParameters.DFPaginationParameters
            {
                Page = page,
                RunStatus = runStatus,
                LogText = ParseDataField(dataJson, "LogText", ""),
                GroupId = ParseDataField(dataJson, "GroupId", ""),
                LookBackInterval = lookBackInterval
            };

            // A case-insensitive match, unlike the exact matches in the other actions; any
            // category that does not match, including an unrelated one, takes the normal history
            // branch.
            var isFailedRunsMode = "Data Factory Pipeline - Failed Run".Equals(data.CategoryName, StringComparison.OrdinalIgnoreCase);

            // Both helpers receive the same pagination parameters; only the failed-run flag
            // decides which history view model is built.
            object historyResult = isFailedRunsMode
                ? await GetDataFactoryPipelineFailedRunHistoryViewModelAsync(data.ResourceName, data.ApplicationName ?? string.Empty, parameters)
                : await GetDataFactoryPipelineHistoryViewModelAsync(data.ResourceName, data.ApplicationName ?? string.Empty, parameters);

            // The flag is passed on again so the collection is built for the matching mode; this
            // read-only action invalidates no cache.
            return Ok(CreateDataFactoryPipelineHistoryApiCollection(historyResult, isFailedRunsMode));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error executing DataFactoryPipeline/HistoryOnSync action for category '{CategoryName}'", data.CategoryName);

            // Exceptions from either history helper are returned as a 500 with their message.
            return StatusCode((int)HttpStatusCode.InternalServerError, ex.Message);
        }
    }


    #endregion
}
