using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Filters;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.Gallerel;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;
using Gallerel.Agent.Controllers;
using Gallerel.Contracts.Agent;
using Gallerel.Contracts.Agent.Actions;
using Gallerel.Contracts.Agent.ApiCollection;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;

namespace Gallerel.Agent.AzureLogicApps.Controllers;

public partial class ActionsController : ActionsControllerGenerated
{
    [Route("clearworkflowruns")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> ClearWorkflowRuns([FromBody] ActionPostRequestDto postRequest)
    {
        // This is computed before CommonActionsWorkflows overwrites CategoryName, so it reflects
        // the category as sent. The match is an exact, case-sensitive string comparison, and any
        // other category keeps the "Runs" wording.
        string whatToClearToastText = "Runs";
        if (CategoryTypes.LOGICAPPFAILEDTRIGGERS.Name == postRequest.CategoryName)
        {
            whatToClearToastText = "Triggers";
        }

        try
        {
            // An empty or null Data throws before any lookup, and the catch below turns that into
            // a 500.
            ArgumentException.ThrowIfNullOrEmpty(postRequest.Data, "data cannot be null");
            (postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName) = CommonActionsWorkflows(postRequest.ResourceName,
                postRequest.CategoryName,
                postRequest.ApplicationName, out _,
                out var subscriptionName,
                out var resourceGroupName,
                out var name,
                out var webSiteName);

            // The tuple above replaces ResourceName, CategoryName and ApplicationName on the
            // request, so every message after this point uses the returned values. This lookup
            // only serves as an existence check, and dbWorkflow is not used further here.
            var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);
            ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");

            // The payload can arrive as a JSON array wrapped in a quoted, escaped string.
            // Stripping the outer quotes and every backslash turns "[{\"Id\":\"…\"}]" into
            // [{"Id":"…"}] so that it deserializes as a list.
            postRequest.Data = postRequest.Data.Trim('"');
            postRequest.Data = postRequest.Data.Replace("\\", "");

            var guidIds = JsonSerializer.Deserialize<List<GuidId>>(postRequest.Data);

            // An empty list is treated the same as a failed deserialization, and both end in a 500
            // through the catch.
            if (guidIds == null || guidIds.Count == 0)
            {
                throw new Exception($"The submitted workflow {whatToClearToastText} are invalid. Failed to Deserialize the list of ids or no ids found");
            }

            // Runs are flagged as deleted rather than removed. The flag is set to true for every
            // submitted id, and duplicates are passed through as given.
            await _workflowRunsDataAccess.UpdateIsDeletedAsync(guidIds?.Select(o => o.Id).ToList(), true);

            ApiCollectionDto apiCollection = new()
            {
                Collection = new CollectionDto()
                {
                    Items =
                    [
                        new ItemDto()
                        {
                            Data = new ErrorDto()
                            {
                                Title = "Cleared Logic App Failed " + whatToClearToastText,
                                Message = $"Cleared failed {whatToClearToastText} for Logic App '{postRequest.ResourceName}' these {whatToClearToastText} will no longer be evaluate"
                            }
                        }
                    ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo
                            .GetVersionInfo(Assembly.GetAssembly(GetType())?.Location!)
                            .FileVersion
                }
            };

            return StatusCode(200, apiCollection);
        }
        catch (Exception e)
        {
            // If the failure happens before CommonActionsWorkflows returns, ResourceName here is
            // still the raw request value.
            _logger.LogError(e, "Encountered error while executing Clear Workflow {whatToClearToastText} Action on {resourceName}", whatToClearToastText, postRequest.ResourceName);
            return StatusCode(500, new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items =
                    [
                        new ItemDto()
                        {
                            Data = new ErrorDto()
                            {
                                Code = "500",
                                Title = "Error",
                                Message = $"Encountered error while executing ClearWorkflow {whatToClearToastText} Action on {postRequest.ResourceName}. For more details please investigate the diagnostics files"
                            }
                        }
                    ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo
                            .GetVersionInfo(Assembly.GetAssembly(GetType())?.Location!)
                            .FileVersion
                }
            });
        }
    }

    [Route("updateWorkflowRunDetails")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> UpdateWorkflowRunDetails([FromBody] ActionPostRequestDto postRequest)
    {
        try
        {
            ArgumentException.ThrowIfNullOrEmpty(postRequest.Data, "data cannot be null");
            (postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName) = CommonActionsWorkflows(postRequest.ResourceName,
                postRequest.CategoryName,
                postRequest.ApplicationName, out _,
                out var subscriptionName,
                out var resourceGroupName,
                out var name,
                out var webSiteName);

            var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);
            ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");

            // Unlike ClearWorkflowRuns, no unquoting or unescaping is done here, so Data must be a
            // plain JSON object. A literal JSON null deserializes to null and is rejected on the
            // next line.
            var workflowRunEditModel = JsonSerializer.Deserialize<WorkflowRunEditModel?>(postRequest.Data);
            ArgumentNullException.ThrowIfNull(workflowRunEditModel, $"workflowRunEditModel cannot be null");

            // A null result is taken to mean that no run with this id exists. On success, the
            // returned run record becomes the item data.
            var dbWorkflowRun = await _workflowRunsDataAccess.UpdateRunDetailsAsync(workflowRunEditModel.WorkflowRunId, workflowRunEditModel.Comment);
            ArgumentNullException.ThrowIfNull(dbWorkflowRun, $"Workflow Run '{workflowRunEditModel.WorkflowRunId}' not found in DB");

            ApiCollectionDto apiCollection = new()
            {
                Collection = new CollectionDto()
                {
                    Items =
                    [
                        new ItemDto()
                        {
                            Data = dbWorkflowRun
                        }
                    ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo
                            .GetVersionInfo(Assembly.GetAssembly(GetType())?.Location!)
                            .FileVersion
                }
            };

            return StatusCode(200, apiCollection);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Encountered error while executing UpdateWorkflowRunDetails Action on {resourceName}", postRequest.ResourceName);
            return StatusCode(500, new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items =
                    [
                        new ItemDto()
                        {
                            Data = new ErrorDto()
                            {
                                Code = "500",
                                Title = "Error",
                                Message = $"Encountered error while executing UpdateWorkflowRunDetails Action on {postRequest.ResourceName}. For more details please investigate the diagnostics files"
                            }
                        }
                    ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo
                            .GetVersionInfo(Assembly.GetAssembly(GetType())?.Location!)
                            .FileVersion
                }
            });
        }
    }

    [Route("disablelogicapp")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> DisableLogicApp([FromBody] ActionPostRequestDto postRequest)
    {
        try
        {
            (postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName) = CommonActionsWorkflows(postRequest.ResourceName,
                postRequest.CategoryName,
                postRequest.ApplicationName, out SubscriptionSettings settings,
                out var subscriptionName,
                out var resourceGroupName,
                out var name,
                out var webSiteName);

            var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);
            ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");

            CollectionDto collection = new()
            {
                Version = FileVersionInfo
                                    .GetVersionInfo(Assembly.GetAssembly(GetType())?.Location!)
                                    .FileVersion,
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Items = new List<ItemDto>()
            };

            // Failures inside this block still return 200, with an Error item and the "Exception"
            // template. Only failures in the lookup above reach the outer catch and a 500.
            try
            {
                // An empty webSiteName means a workflow addressed directly under
                // Microsoft.Logic/workflows, which has its own disable endpoint. Otherwise the
                // workflow lives inside a site and is switched through that site's app settings.
                if (string.IsNullOrWhiteSpace(webSiteName)) // Workflow
                {
                    await _azureApiService.PostAsync($"subscriptions/{settings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Logic/workflows/{name}/disable?api-version=2016-06-01",
                                                $"{settings.TenantId}_{settings.ClientId}_{settings.ClientSecret}");
                }
                else
                {
                    // Read AppSettings from Azure
                    Dictionary<string, string> headers = new()
                                    {
                                        { "commandName", "Microsoft_Azure_EMA.getAppSettings" }
                                    };
                    // The full settings list is read first because the PUT below replaces the
                    // whole app settings collection. Sending only the one key would drop every
                    // other setting.
                    var partUrl = $"subscriptions/{settings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/appsettings/list?api-version=2022-03-01";

                    AppSettingsDTO? appSettings = await _azureApiService
                                        .PostAsync<AppSettingsDTO?>(partUrl,
                                        $"{settings.TenantId}_{settings.ClientId}_{settings.ClientSecret}",
                                        headers);

                    if (appSettings != null)
                    {
                        // The key is built from the request's ResourceName as returned by
                        // CommonActionsWorkflows, not from name. For ResourceName "orders", the
                        // key is Workflows.orders.FlowState.
                        var workFlowAppSettingKey = $"Workflows.{postRequest.ResourceName}.FlowState";
                        // Either branch leaves the key set to "Disabled", whether or not it
                        // existed before.
                        if (appSettings.Properties.ContainsKey(workFlowAppSettingKey))
                        {
                            appSettings.Properties[workFlowAppSettingKey] = "Disabled";
                        }
                        else
                        {
                            appSettings.Properties.Add(workFlowAppSettingKey, "Disabled");
                        }
                    }

                    ArgumentNullException.ThrowIfNull(appSettings, $"App settings for site '{webSiteName}' could not be read");
                    // Post AppSettings to Azure
                    partUrl = $"subscriptions/{settings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/appsettings?api-version=2022-03-01";
                    // The same headers dictionary is reused, so only commandName changes between
                    // the read and the write.
                    headers["commandName"] = "Microsoft_Azure_EMA.setAppSettings";
                    await _azureApiService.PutAsync(partUrl,
                                            $"{settings.TenantId}_{settings.ClientId}_{settings.ClientSecret}",
                                            headers, appSettings);
                }

                // Updated State in Database 
                dbWorkflow.State = "Disabled";
                // The database state is changed only after the cloud call has returned without
                // throwing. If this update fails after the cloud call succeeded, the cloud and the
                // database disagree and the caller sees the error item.
                await _workflowsDataAccess.UpdateAsync(dbWorkflow);

                collection.Items.Add(new ItemDto()
                {
                    Data = new ErrorDto()
                    {
                        Title = "Success",
                        Message = $"The Logic App '{postRequest.ResourceName}' is now disabled"
                    }
                });

                collection.Template = GetTemplates(new List<string>() { "Execute" });
            }
            catch (Exception e)
            {
                collection.Items.Add(new ItemDto()
                {
                    Data = new ErrorDto()
                    {
                        Title = "Error",
                        Message = $"Unknown error, please check the Azure Portal for additional information. Can not disable the Logic App: '{postRequest.ResourceName}'"
                    }
                });
                collection.Template = GetTemplates(new List<string>() { "Exception" });
                _logger.LogError(e, "Error occurred when try to Disable Logic App '{resourceName}'", postRequest.ResourceName);
            }

            ApiCollectionDto apiCollection = new()
            {
                Collection = collection
            };
            return StatusCode(200, apiCollection);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred when try to Disable Logic App '{resourceName}'", postRequest.ResourceName);
            string message = $"Error occurred when try to Disable Logic App '{postRequest.ResourceName}', Error: {ex.Message}";

            // This 500 body is a plain string, not an ApiCollectionDto, so callers must handle two
            // response shapes.
            return StatusCode(500, $"There is a problem disabling the Logic App. {message}");
        }
    }

    [Route("IgnoreEvaluation")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> IgnoreEvaluation([FromBody] ActionPostRequestDto postRequest)
    {
        try
        {
            (postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName) = CommonActionsWorkflows(postRequest.ResourceName,
                postRequest.CategoryName,
                postRequest.ApplicationName, out _,
                out var subscriptionName,
                out var resourceGroupName,
                out var name,
                out var webSiteName);

            var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);
            ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");
            // The time is stored in UTC. Later threshold checks skip failures older than this
            // time, so repeating the action moves the cut-off forward to the new call's time.
            dbWorkflow.ClearTime = DateTime.UtcNow;
            var workflowAfterUpdate = await _workflowsDataAccess.UpdateAsync(dbWorkflow);

            // A null result from the update is treated as a failed write.
            ArgumentNullException.ThrowIfNull(workflowAfterUpdate, $"Encountered error while trying to update clear time for logic app: {postRequest.ResourceName}. result from Db Update action is null");

            // This checks that the clear time survived the round trip through the database, and
            // does not just rely on the value set in memory.
            if (!workflowAfterUpdate.ClearTime.HasValue)
                throw new Exception($"Encountered error while trying to update clear time for logic app: {postRequest.ResourceName}. Clear time is null after update");

            ApiCollectionDto apiCollections = new()
            {
                Collection = new CollectionDto()
                {
                    Items =
                    [
                        new ItemDto()
                        {
                            Data = new ErrorDto()
                            {
                                Title = "Success",
                                Message = $"The clear time updated successfully. Threshold evaluation for Logic App: '{postRequest.ResourceName}' will use clear time as part of its evaluation"
                            }
                        }
                    ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo
                            .GetVersionInfo(Assembly.GetAssembly(GetType())?.Location!)
                            .FileVersion
                }
            };

            return StatusCode(200, apiCollections);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Encountered error while executing IgnoreEvaluation Action on Logic app for {resourceName}", postRequest.ResourceName);
            // As in DisableLogicApp, the error body is a plain string rather than an
            // ApiCollectionDto.
            return StatusCode(500, $"There is a problem executing IgnoreEvaluation Action on Logic app for {postRequest.ResourceName}. For more details please investigate the Diagnostics files");
        }
    }

    [Route("enablelogicapp")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> EnableLogicApp([FromBody] ActionPostRequestDto postRequest)
    {
        try
        {
            (postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName) = CommonActionsWorkflows(postRequest.ResourceName,
                postRequest.CategoryName,
                postRequest.ApplicationName, out SubscriptionSettings settings,
                out var subscriptionName,
                out var resourceGroupName,
                out var name,
                out var webSiteName);

            var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);
            ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");

            CollectionDto collection = new CollectionDto()
            {
                Items = new List<ItemDto>(),
                Version = FileVersionInfo
                                    .GetVersionInfo(Assembly.GetAssembly(GetType())?.Location!)
                                    .FileVersion,
                Href = new Uri(HttpContext.Request.GetDisplayUrl())
            };

            // Errors in this block become a 200 response with an Error item and the "Exception"
            // template, not a 500.
            try
            {
                // This mirrors DisableLogicApp. An empty webSiteName uses the workflow enable
                // endpoint, and anything else goes through the site's app settings.
                if (string.IsNullOrWhiteSpace(webSiteName)) // Workflow
                {
                    await _azureApiService.PostAsync($"subscriptions/{settings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Logic/workflows/{name}/enable?api-version=2016-06-01",
                                                $"{settings.TenantId}_{settings.ClientId}_{settings.ClientSecret}");
                }
                else
                {
                    // Read AppSettings from Azure
                    Dictionary<string, string> headers = new()
                                                        {
                                                            { "commandName", "Microsoft_Azure_EMA.getAppSettings" }
                                                        };
                    // The list is read in full because the PUT that follows replaces every app
                    // setting on the site.
                    var partUrl = $"subscriptions/{settings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/appsettings/list?api-version=2022-03-01";

                    AppSettingsDTO? appSettings = await _azureApiService
                                                        .PostAsync<AppSettingsDTO?>(partUrl,
                                                        $"{settings.TenantId}_{settings.ClientId}_{settings.ClientSecret}",
                                                        headers);

                    if (appSettings != null)
                    {
                        // The key follows the same Workflows.{ResourceName}.FlowState pattern as
                        // in DisableLogicApp, and is set to "Enabled" whether it existed or not.
                        string workFlowAppSettingKey = $"Workflows.{postRequest.ResourceName}.FlowState";
                        if (appSettings.Properties.ContainsKey(workFlowAppSettingKey))
                        {
                            appSettings.Properties[workFlowAppSettingKey] = "Enabled";
                        }
                        else
                        {
                            appSettings.Properties.Add(workFlowAppSettingKey, "Enabled");
                        }
                    }

                    ArgumentNullException.ThrowIfNull(appSettings, $"App settings for site '{webSiteName}' could not be read");
                    // Post AppSettings to Azure
                    headers["commandName"] = "Microsoft_Azure_EMA.setAppSettings";
                    partUrl = $"subscriptions/{settings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/appsettings?api-version=2022-03-01";

                    await _azureApiService.PutAsync(partUrl,
                                                        $"{settings.TenantId}_{settings.ClientId}_{settings.ClientSecret}",
                                                        headers,
                                                        appSettings);
                }

                // Updated State in Database 
                dbWorkflow.State = "Enabled";
                // The state is written only after the cloud call succeeds. A failure here after
                // the cloud change leaves the two out of step.
                await _workflowsDataAccess.UpdateAsync(dbWorkflow);

                collection.Items.Add(new ItemDto()
                {
                    Data = new ErrorDto()
                    {
                        Title = "Success",
                        Message = $"The Logic App '{postRequest.ResourceName}' is now enabled"
                    }
                });

                collection.Template = GetTemplates(new List<string>() { "Execute" });
            }
            catch (Exception e)
            {
                collection.Items.Add(new ItemDto()
                {
                    Data = new ErrorDto()
                    {
                        Title = "Error",
                        Message = $"Unknown error, please check the Azure Portal for additional information. Can not enable the Logic App: '{postRequest.ResourceName}'"
                    }
                });
                collection.Template = GetTemplates(new List<string>() { "Exception" });
                _logger.LogError(e, "Error occurred when try to Enable Logic App '{resourceName}'", postRequest.ResourceName);
            }

            ApiCollectionDto apiCollection = new()
            {
                Collection = collection
            };
            return StatusCode(200, apiCollection);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred when try to Enable Logic App '{resourceName}'", postRequest.ResourceName);
            string message = $"Error occurred when try to Enable Logic App '{postRequest.ResourceName}', Error: {ex.Message}";

            // This 500 body is a plain string, unlike the ApiCollectionDto returned on success.
            return StatusCode(500, $"Error to Enable Logic App. {message}");
        }
    }
}
