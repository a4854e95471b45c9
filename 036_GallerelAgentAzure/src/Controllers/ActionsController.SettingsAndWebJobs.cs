/*
 * Handles the Azure agent's POST actions that save monitoring settings and its GET actions that
 * return WebJob output. Each save handler logs the request, resolves ApplicationName into name
 * parts and subscription settings where needed, reads fields from the posted Data, and routes on
 * CategoryName to one action service. A failed service result becomes a 400 response. A successful
 * save calls InvalidateAzureActionCacheAsync before answering. The two download handlers read
 * through GetCachedAzureActionAsync instead. An unsupported category throws an ArgumentException
 * that the handler's own catch turns into a 500.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Services.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.Azure.Controllers
{
    public partial class ActionsController : ActionsControllerGenerated
    {
        // Provider override for Action Controller
        [Route("savemonitoredresourcegroups")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveMonitoredResourceGroups([FromBody] Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // Every failure inside this block ends in the catch below, including the
            // ArgumentException thrown for an unsupported category. That catch answers with 500
            // and the exception text, not a 400 envelope.
            try
            {
                // The category and resource are logged before any parsing, so requests that later
                // fail are still traceable in the log.
                _logger.LogInformation("SaveMonitoredResourceGroups action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                // Handle post data
                var saveResult = data.CategoryName switch
                {
                    "Resource Group" => (await _resourceGroupActionService.SaveDescriptionAsync(data.ResourceName, data.ApplicationName, data.Data)) as object,
                    "Azure Subscription" => (await _eventGridActionService.SaveMonitoredResourceGroupsAsync(data.Data)) as object,
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveMonitoredResourceGroups action.")
                };

                // Return the expected JSON response
                var typedResult = (ResourceGroupDetailsResult)saveResult;

                // A failed save stops here and is answered with 400. The cache is left untouched
                // because nothing was changed.
                if (!typedResult.Success)
                {
                    // Builds the error envelope inline rather than through BadRequestWithError.
                    // The envelope carries code "400", the service message, the current request's
                    // display URL as Href, and the "ExecuteAction" template, so the caller can
                    // retry the action from the response.
                    var errorResponse = new ApiCollectionDto
                    {
                        Collection = new CollectionDto
                        {
                            Error = new ErrorDto
                            {
                                Code = "400",
                                Title = "Bad Settings",
                                Message = typedResult.Message
                            },
                            Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
                            Template = GetTemplates(new List<string> { "ExecuteAction" })
                        }
                    };
                    // The envelope goes out as the body of a BadRequest result, so the status is
                    // 400 while the body has the same collection shape as a normal response.
                    return BadRequest(errorResponse);
                }

                // The cache is invalidated only after a confirmed save, so reads that follow do
                // not serve data from before the change.
                await InvalidateAzureActionCacheAsync();

                // An anonymous object is sent instead of the service result. The response
                // therefore carries only these three flags and the message, under the member names
                // exactly as written.
                return OkExecuteActionByMemberName(new { Success = true, IsSuccess = false, isSuccess = true, Message = typedResult.Message });
            }
            catch (Exception ex)
            {
                // The exception is logged with the category, and the client receives only
                // ex.Message with status 500, not an ApiCollectionDto.
                _logger.LogError(ex, "Error executing SaveMonitoredResourceGroups action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }


        // Provider override for Action Controller
        [Route("saveapplicationinsightsconfiguration")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveApplicationInsightsConfiguration([FromBody] Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // Like the other save handlers, an unsupported category or an unresolved subscription
            // throws inside this try and ends as a 500.
            try
            {
                _logger.LogInformation("SaveApplicationInsightsConfiguration action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                // ParseApplicationName returns the split name parts together with the matching
                // subscription settings. The settings are null when no subscription matches, which
                // the switch guard below relies on.
                var (nameProps, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
                // With only one name part, the resource group becomes an empty string. That value
                // is still passed to SaveConfigAsync, because this path has no guard on it.
                var resourceGroupName = nameProps.Length > 1 ? nameProps[1] : string.Empty;

                // Handle post data
                var actionResult = data.CategoryName switch
                {
                    "Application Insights" when subscriptionSettings is not null =>
                        await _applicationInsightsActionService.SaveConfigAsync(data.ResourceName, subscriptionSettings.SubscriptionId, resourceGroupName, data.Data),
                    "Application Insights" =>
                        throw new ArgumentException($"No subscription found matching '{(nameProps.Length > 0 ? nameProps[0] : string.Empty)}' in ApplicationName '{data.ApplicationName}' for SaveAppInsightsConfig operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveAppInsightsConfig action.")
                };

                // The "as" cast yields null if the service returns another type. In that case the
                // failure check is skipped and the method falls through to the success path.
                var result = actionResult as ApplicationInsightsDetailsResult;
                if (result is not null && !result.Success)
                {
                    // On failure, ErrorMessage is preferred and Message is used when ErrorMessage
                    // is null. Both are reported under the title "Save Failed".
                    return BadRequestWithError("Save Failed", result.ErrorMessage ?? result.Message);
                }

                // Invalidation runs only after the result passed the failure check above.
                await InvalidateAzureActionCacheAsync();

                // The original service result is returned, not the narrowed cast, so its full
                // shape reaches the client.
                return OkExecuteAction(actionResult);
            }
            catch (Exception ex)
            {
                // The log text names the action "SaveAppInsightsConfig", a shorter name than the
                // route. Search for that text when tracing these errors.
                _logger.LogError(ex, "Error executing SaveAppInsightsConfig action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        // Provider override for Action Controller
        [Route("savecertificatethresholds")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveCertificateThresholds([FromBody] Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // In this handler the payload is parsed before the category is checked. A request with
            // the wrong category still runs the parsing before it throws.
            try
            {
                _logger.LogInformation("SaveCertificateThresholds action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                // Only the subscription settings are used here. The name parts are not needed
                // because the certificate service takes no resource group.
                var (nameProps, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);

                // The posted Data holds a nested "data" field. The individual settings are read
                // from that inner payload, with an empty string passed as each lookup's last
                // argument.
                var payload = ParseDataField(data.Data, "data", "");
                // A limit that ParseNullableInt returns as null is later replaced by the fixed
                // defaults in the service call.
                var warningLimit = ParseNullableInt(ParseDataField(payload, "warningLimit", ""));
                var errorLimit = ParseNullableInt(ParseDataField(payload, "errorLimit", ""));
                var description = ParseDataField(payload, "description", "");

                // A wrong category throws, and the catch turns it into 500. A missing
                // subscription, checked next, returns 400 instead.
                if (data.CategoryName != "Certificate")
                {
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveCertificateThresholds action.");
                }

                // Without resolved subscription settings there is no SubscriptionId to pass, so
                // the request is rejected before the service is called.
                if (subscriptionSettings is null)
                {
                    return BadRequestWithError("Bad Settings", "Invalid ApplicationName: unable to resolve subscription from ApplicationName for SaveCertificateThresholds operation.");
                }

                // Missing limits fall back to 14 for the warning and 7 for the error. For example,
                // a payload with only warningLimit "30" sends 30 and 7.
                var typed = await _certificateActionService.EditThresholdsAsync(
                    data.ResourceName,
                    subscriptionSettings.SubscriptionId,
                    warningLimit ?? 14,
                    errorLimit ?? 7,
                    description);

                // The service reports failure through Success rather than throwing, so it is
                // checked explicitly here.
                if (!typed.Success)
                {
                    return BadRequestWithError("Bad Settings", typed.ErrorMessage ?? typed.Message);
                }

                // The cache is cleared only after a successful threshold edit.
                await InvalidateAzureActionCacheAsync();

                return OkExecuteAction(typed);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing SaveCertificateThresholds action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        // Provider override for Action Controller
        [Route("saveeventhubflowsettings")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveEventHubFlowSettings([FromBody] Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // This handler does not resolve ApplicationName itself. It passes the raw string to
            // the Event Hub service.
            try
            {
                _logger.LogInformation("SaveEventHubFlowSettings action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                // No subscription required.

                switch (data.CategoryName)
                {
                    // A switch statement is used so this case can return early on failure and on
                    // success. The default case throws.
                    case "Event Hub":
                        var payload = ParseDataField(data.Data, "data", "");
                        // enabled is true only when the field parses as "true" in any casing. A
                        // missing, empty or unparseable value such as "yes" gives false.
                        var enabled = bool.TryParse(ParseDataField(payload, "enabled", ""), out var e) && e;
                        // The flow warning time span is passed on as the raw string. Any
                        // validation of it is left to the service.
                        var flowWarningTimeSpan = ParseDataField(payload, "flowWarningTimeSpan", "");

                        // The resource name and the unresolved ApplicationName are handed straight
                        // to the service, together with the two parsed settings.
                        var saveResult = await _eventHubActionService.SaveSpecificFlowSettingsAsync(data.ResourceName, data.ApplicationName, enabled, flowWarningTimeSpan);

                        if (!saveResult.Success)
                        {
                            return BadRequestWithError("Bad Settings", saveResult.ErrorMessage ?? saveResult.Message);
                        }

                        await InvalidateAzureActionCacheAsync();

                        return OkExecuteAction(saveResult);

                    // Any category other than "Event Hub" reaches here. The throw is caught below
                    // and answered with 500.
                    default:
                        throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveEventHubFlowSettings action.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing SaveEventHubFlowSettings action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        // Provider override for Action Controller
        [Route("savespecificwebjob")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveSpecificWebJob([FromBody] Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // The ApplicationName must resolve to a subscription, a resource group and a site
            // before the WebJob service is called.
            try
            {
                _logger.LogInformation("SaveSpecificWebJob action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                // ApplicationName format: [Subscription].[ResourceGroup].[Site]
                var (nameProps, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
                // ElementAtOrDefault gives null instead of throwing when the part is missing. A
                // two-part name therefore leaves siteName null and fails the guard below.
                var resourceGroupName = nameProps.ElementAtOrDefault(1);
                var siteName = nameProps.ElementAtOrDefault(2);

                // All four thresholds are read as raw strings from the inner "data" payload and
                // passed to the service unchanged.
                var payloadJson = ParseDataField(data.Data, "data", "");
                var warningTimeSpan = ParseDataField(payloadJson, "warningTimeSpan", "");
                var errorTimeSpan = ParseDataField(payloadJson, "errorTimeSpan", "");
                var warningDuration = ParseDataField(payloadJson, "warningDuration", "");
                var errorDuration = ParseDataField(payloadJson, "errorDuration", "");

                // Handle post data
                var resultObj = data.CategoryName switch
                {
                    "Web Job - Triggered" when subscriptionSettings is not null && !string.IsNullOrWhiteSpace(resourceGroupName) && !string.IsNullOrWhiteSpace(siteName) =>
                        await _webJobActionService.SaveSpecificAsync(
                            data.ResourceName,
                            subscriptionSettings.SubscriptionId,
                            resourceGroupName,
                            siteName,
                            warningTimeSpan,
                            errorTimeSpan,
                            warningDuration,
                            errorDuration),
                    "Web Job - Triggered" => throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for SaveSpecificWebJob operation."),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveSpecificWebJob action.")
                };

                // The switch result is narrowed to WebJobActionResult before Success is read.
                // Every non-throwing branch comes from SaveSpecificAsync.
                var result = resultObj as WebJobActionResult;
                if (!result!.Success)
                {
                    return BadRequestWithError("Bad Settings", result.ErrorMessage ?? result.Message);
                }

                // The cache is cleared only after the WebJob settings were saved.
                await InvalidateAzureActionCacheAsync();

                return OkExecuteAction(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing SaveSpecificWebJob action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        // Provider override for Action Controller
        [Route("saveappregistrationthresholds")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveAppRegistrationThresholds([FromBody] Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // All validation errors here either throw, which ends as 500, or come back from the
            // service as a failed result, which ends as 400.
            try
            {
                _logger.LogInformation("SaveAppRegistrationThresholds action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                // Unlike the certificate and Key Vault handlers, an unresolved subscription does
                // not stop this call. TenantId becomes an empty string and SubscriptionId is
                // passed as null.
                var (nameProps, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
                // The first name part is passed as the subscription name even when no subscription
                // settings matched it. It is empty when ApplicationName has no parts.
                var subscriptionName = nameProps.Length > 0 ? nameProps[0] : string.Empty;

                // Parse the JSON payload from UI dialog
                var payload = ParseDataField(data.Data, "data", "");
                // The payload nests a second object, "CertificateThresholds". Its warningLimit and
                // errorLimit are read from that inner object, separately from the credential
                // limits at the top level.
                var credentialThresholds = ParseDataField(payload, "CertificateThresholds", "");
                // The top-level limits default to 14 and 7 in the service call. The certificate
                // limits below are passed as nullable values with no default.
                var credentialWarningLimit = ParseNullableInt(ParseDataField(payload, "warningLimit", ""));
                var credentialErrorLimit = ParseNullableInt(ParseDataField(payload, "errorLimit", ""));
                var certificateWarningLimit = ParseNullableInt(ParseDataField(credentialThresholds, "warningLimit", ""));
                var certificateErrorLimit = ParseNullableInt(ParseDataField(credentialThresholds, "errorLimit", ""));
                var description = ParseDataField(payload, "description", "");

                // Handle post data
                var result = data.CategoryName switch
                {
                    "App Registration" => await _appRegistrationActionService.EditThresholdsAsync(
                        data.ResourceName,
                        subscriptionSettings?.TenantId ?? string.Empty,
                        credentialWarningLimit ?? 14,
                        credentialErrorLimit ?? 7,
                        description,
                        subscriptionSettings?.SubscriptionId,
                        subscriptionName,
                        certificateWarningLimit,
                        certificateErrorLimit),
                    _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveAppRegistrationThresholds action.")
                };

                // Success is checked on the returned result. The service reports failure through
                // that flag, which becomes a 400 response.
                if (!result.Success)
                {
                    return BadRequestWithError("Bad Settings", result.ErrorMessage ?? result.Message);
                }

                // The cache is cleared only after the app registration thresholds were saved.
                await InvalidateAzureActionCacheAsync();

                return OkExecuteAction(result);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing SaveAppRegistrationThresholds action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        // Provider override for Action Controller
        [Route("savekeyvaultthresholds")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> SaveKeyVaultThresholds([FromBody] Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data)
        {
            // The Key Vault save needs both a subscription and a resource group from
            // ApplicationName.
            try
            {
                _logger.LogInformation("SaveKeyVaultThresholds action requested for category '{CategoryName}', resource '{ResourceName}'",
                    data.CategoryName, data.ResourceName);

                // ApplicationName is 3 parts: [subscription].[resourceGroup].[resourceName]
                var (nameParts, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
                // With fewer than two name parts the resource group is null. The check below then
                // rejects the request with 400.
                string? resourceGroup = nameParts.Length >= 2 ? nameParts[1] : null;

                // Parse the JSON payload from UI dialog
                var payload = ParseDataField(data.Data, "data", "");
                var warningLimit = ParseNullableInt(ParseDataField(payload, "warningLimit", ""));
                var errorLimit = ParseNullableInt(ParseDataField(payload, "errorLimit", ""));
                var description = ParseDataField(payload, "description", "");

                // The category is checked before the name resolution. A wrong category throws and
                // is answered with 500.
                if (data.CategoryName != "Key Vault")
                {
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveKeyVaultThresholds action.");
                }

                // A missing subscription or a blank resource group returns 400 with a fixed
                // message, before any service call.
                if (subscriptionSettings is null || string.IsNullOrWhiteSpace(resourceGroup))
                {
                    return BadRequestWithError("Bad Settings", "Invalid ApplicationName: unable to resolve subscription or resource group from ApplicationName for SaveKeyVaultThresholds operation.");
                }

                // Handle post data
                var typedResult = await _keyVaultActionService.EditThresholdsAsync(
                    data.ResourceName,
                    subscriptionSettings.SubscriptionId ?? string.Empty,
                    resourceGroup,
                    warningLimit ?? 14,
                    errorLimit ?? 7,
                    description);

                // A failed edit is reported as "Save Failed", with ErrorMessage preferred over
                // Message.
                if (!typedResult.Success)
                {
                    return BadRequestWithError("Save Failed", typedResult.ErrorMessage ?? typedResult.Message);
                }

                await InvalidateAzureActionCacheAsync();

                return OkExecuteAction(typedResult);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing SaveKeyVaultThresholds action for category '{CategoryName}'", data.CategoryName);
                return StatusCode(500, ex.Message);
            }
        }

        // Provider override for Action Controller
        [Route("downloadwebjoboutput")]
        [HttpGet]
        public async Task<ActionResult<ApiCollectionDto>> DownloadWebJobOutput(
            string resourceName,
            string categoryName,
            string applicationName,
            string identifier)
        {
            // This GET handler reads through the action cache and never invalidates it.
            try
            {
                _logger.LogInformation("DownloadWebJobOutput action requested for category '{CategoryName}', resource '{ResourceName}'",
                    categoryName, resourceName);

                // ApplicationName format: [Subscription].[ResourceGroup].[Site]
                var (nameProps, subscriptionSettings) = AgentHelper.ParseApplicationName(applicationName, _agentSettings);
                // Index 1 is the resource group and index 2 the site. Either one is null when
                // ApplicationName has too few parts.
                var resourceGroupName = nameProps.ElementAtOrDefault(1);
                var siteName = nameProps.ElementAtOrDefault(2);

                // The identifier is the URL-encoded blob URI passed by the UI — unescape it to get the real URL
                var outputUrl = string.IsNullOrWhiteSpace(identifier) ? string.Empty : Uri.UnescapeDataString(identifier);

                // The cache key combines the category with the unescaped output URL, so each
                // output blob gets its own entry. The category checks run inside the factory
                // delegate, so they happen only when GetCachedAzureActionAsync invokes it.
                var result = await GetCachedAzureActionAsync(
                    $"DownloadWebJobOutput:{categoryName}:{outputUrl}",
                    "appservices",
                    resourceName,
                    applicationName,
                    async _ => categoryName switch
                    {
                        "Web Job - Triggered" when subscriptionSettings is not null && !string.IsNullOrWhiteSpace(resourceGroupName) && !string.IsNullOrWhiteSpace(siteName) =>
                            await _webJobActionService.DownloadOutputAsync(resourceName, subscriptionSettings.SubscriptionId, resourceGroupName, siteName, outputUrl),
                        "Web Job - Triggered" => throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for DownloadWebJobOutput operation."),
                        _ => throw new ArgumentException($"Category '{categoryName}' does not support the DownloadWebJobOutput action.")
                    });

                // When no error message is present, the fallback text names the WebJob taken from
                // the result.
                if (!result.Success)
                {
                    return BadRequestWithError("Download Failed", result.ErrorMessage ?? $"Unable to download output for WebJob '{result.WebJobName}'.");
                }

                // Missing fields fall back to fixed values: file name "output_log.txt", size 0,
                // content type application/octet-stream, and format "RAW". The content is sent as
                // base64_encoded_data.
                return OkExecuteActionByMemberName(new
                {
                    Success = result.Success,
                    IsSuccess = !result.Success,
                    isSuccess = result.Success,
                    Message = "Content downloaded successfully",
                    ErrorMessage = result.ErrorMessage ?? string.Empty,
                    fileName = result.Name ?? result.FileName ?? "output_log.txt",
                    base64_encoded_data = result.DownloadContent ?? string.Empty,
                    fileSize = result.Size ?? 0L,
                    contentType = result.ContentType ?? "application/octet-stream",
                    format = result.Format ?? "RAW",
                    webJobName = result.WebJobName
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error executing DownloadWebJobOutput action for category '{CategoryName}'", categoryName);
                return StatusCode(500, ex.Message);
            }
        }

        // Provider override for Action Controller
        [Route("downloadallwebjoboutput")]
        [HttpGet]
        public async Task<ActionResult<ApiCollectionDto>> DownloadAllWebJobOutput(
            string resourceName,
            string categoryName,
            string applicationName)
        {
            // This handler fetches all outputs of one WebJob as a single download.
            try
            {
                _logger.LogInformation("DownloadAllWebJobOutput action requested for category '{CategoryName}', resource '{ResourceName}'",
                    categoryName, resourceName);

                // ApplicationName format: [Subscription].[ResourceGroup].[Site]
                var (nameProps, subscriptionSettings) = AgentHelper.ParseApplicationName(applicationName, _agentSettings);
                // The same three-part resolution as the single download. A missing site or
                // resource group makes the guard fail and the second "Web Job - Triggered" arm
                // throw.
                var resourceGroupName = nameProps.ElementAtOrDefault(1);
                var siteName = nameProps.ElementAtOrDefault(2);

                // The key holds only the category. The resource and application are passed as
                // separate arguments to GetCachedAzureActionAsync.
                var result = await GetCachedAzureActionAsync(
                    $"DownloadAllWebJobOutput:{categoryName}",
                    "appservices",
                    resourceName,
                    applicationName,
                    async _ => categoryName switch
                    {
                        "Web Job - Triggered" when subscriptionSettings is not null && !string.IsNullOrWhiteSpace(resourceGroupName) && !string.IsNullOrWhiteSpace(siteName) =>
                            await _webJobActionService.DownloadAllOutputAsync(resourceName, subscriptionSettings.SubscriptionId, resourceGroupName, siteName),
                        "Web Job - Triggered" => throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for DownloadAllWebJobOutput operation."),
                        _ => throw new ArgumentException($"Category '{categoryName}' does not support the DownloadAllWebJobOutput action.")
                    });

                // A failed fetch is answered with 400 and the title "Download Failed".
                if (!result.Success)
                {
                    return BadRequestWithError("Download Failed", result.ErrorMessage ?? $"Unable to download outputs for WebJob '{result.WebJobName}'.");
                }

                // The fallback file name appends "_output_log.zip" to WebJobName, so "nightly"
                // gives "nightly_output_log.zip". A null WebJobName gives just "_output_log.zip".
                // The format defaults to "ZIP".
                return OkExecuteActionByMemberName(new
                {
                    Success = result.Success,
                    IsSuccess = !result.Success,
                    isSuccess = result.Success,
                    Message = "Content downloaded successfully",
                    ErrorMessage = result.ErrorMessage ?? string.Empty,
                    fileName = result.Name ?? result.FileName ?? result.WebJobName + "_output_log.zip",
                    base64_encoded_data = result.DownloadContent ?? string.Empty,
                    fileSize = result.Size ?? 0L,
                    contentType = result.ContentType ?? "application/octet-stream",
                    format = result.Format ?? "ZIP",
                    webJobName = result.WebJobName
                });
            }
            catch (Exception ex)
            {
                // Exceptions, including those thrown inside the cache factory that reach this
                // point, are logged and answered with 500 and the message.
                _logger.LogError(ex, "Error executing DownloadAllWebJobOutput action for category '{CategoryName}'", categoryName);
                return StatusCode(500, ex.Message);
            }
        }
    }
}
