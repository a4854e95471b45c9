/*
 * Runs agent actions against cloud workflows that are also stored as records in the local
 * database. Each endpoint passes the request's names through CommonActionsWorkflows and looks the
 * workflow up with _workflowsDataAccess.SelectByNameAsync. If the workflow is not found, the
 * endpoint fails with a 500. Clearing and commenting change only run records through
 * _workflowRunsDataAccess. Enable and disable first change the workflow through _azureApiService
 * and only then save the new State, while IgnoreEvaluation stamps a clear time on the workflow
 * row.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.Json;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.Controllers;
using Gallerel.Contracts.Agent.Actions;
using Gallerel.Contracts.Agent.ApiCollection;

using JsonSerializer = System.Text.Json.JsonSerializer;

namespace Gallerel.Agent.AzureLogicApps.Controllers;

public partial class ActionsController : ActionsControllerGenerated
{
  #region Custom Actions

    /// <summary>
    /// Marks a set of run or trigger records as deleted in one call, taking their ids from a JSON
    /// array inside Data. Any failure, including an empty list, an unknown workflow or malformed
    /// JSON, is logged and answered with a 500 collection holding one error item.
    /// </summary>
    [Route("clearworkflowruns")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> ClearWorkflowRuns([FromBody] ActionPostRequestDto postRequest)
    {
        // This label is reused in every message and log line. It becomes "Triggers" only when the
        // category name equals LOGICAPPFAILEDTRIGGERS, so any other category, or a null one, reads
        // as "Runs".
        string whatToClearToastText = "Runs";
        if (Models.Dtos.Gallerel.CategoryTypes.LOGICAPPFAILEDTRIGGERS.Name == postRequest.CategoryName)
        {
            whatToClearToastText = "Triggers";
        }

        try
        {
            // A null or empty Data is rejected before any lookup, so the deserialization below
            // always receives a non-empty string.
            ArgumentException.ThrowIfNullOrEmpty(postRequest.Data, "data cannot be null");

#pragma warning disable CS8625
          (postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName) = CommonActionsWorkflows(postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName, out var _, out var subscriptionName, out var resourceGroupName, out var name, out var webSiteName);
#pragma warning restore CS8625

            // The workflow row is only checked for existence here, because the run update below
            // goes by ids alone.
            DbWorkflow? dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);

            // Throwing keeps a single error path: the outer catch turns the missing workflow into
            // the 500 response.
            ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");

            // Data can arrive as a quoted JSON string with escaped inner quotes. Removing the
            // outer quotes and then every backslash turns "[{\"Id\":\"…\"}]" into [{"Id":"…"}],
            // which deserializes as a list.
            postRequest.Data = postRequest.Data.Trim('"');
            postRequest.Data = postRequest.Data.Replace("\\", "");

            // Only the Id of each GuidId element is used. A JSON null gives a null list, which is
            // rejected just below together with an empty one.
            List<Models.ViewModels.GuidId>? guidIds = JsonSerializer.Deserialize<List<Models.ViewModels.GuidId>>(postRequest.Data);

            // Rejecting a null or empty list here means the update below always receives at least
            // one id. The thrown exception ends in the 500 collection.
            if (guidIds == null || guidIds.Count == 0)
            {
                throw new Exception($"The submitted workflow {whatToClearToastText} are invalid. Failed to Deserialize the list of ids or no ids found");
            }

            // Passing true sets the deleted flag on every listed run in a single call. Because the
            // list was proven non-empty above, the select always yields a list.
            await _workflowRunsDataAccess.UpdateIsDeletedAsync(guidIds?.Select(o => o.Id).ToList(), true);

            // The success payload reuses ErrorDto as a plain title-and-message item. Href echoes
            // the full request URL, and Version is the file version of the assembly that contains
            // this controller.
            ApiCollectionDto? apiCollection = new()
            {
                Collection = new CollectionDto
                {
                    Items = [
                          new() {
                            Data = new ErrorDto { Title = $"Cleared Logic App Failed {whatToClearToastText}", Message = $"Cleared failed {whatToClearToastText} for Logic App '{postRequest.ResourceName}' these {whatToClearToastText} will no longer be evaluate" }
                          }
                        ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? "").FileVersion,
                }
            };

            return StatusCode(StatusCodes.Status200OK, apiCollection);
        }
        catch(Exception exc)
        {
            // The label and resource name are logged as structured values, so the diagnostics
            // entry tells whether runs or triggers failed.
            _logger!.LogError(exc, "Encountered error while executing Clear Workflow {whatToClearToastText} Action on {resourceName}", whatToClearToastText, postRequest.ResourceName);

            // The error body keeps the same collection shape as the success body, so callers parse
            // one format either way, with Code set to "500".
            return StatusCode(StatusCodes.Status500InternalServerError, new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = [
                        new ItemDto {
                            Data = new ErrorDto { Code = $"500", Title = "Error", Message = $"Encountered error while executing ClearWorkflow {whatToClearToastText} Action on {postRequest.ResourceName}. For more details please investigate the diagnostics files" },
                        }
                    ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? "").FileVersion,
                }
            });
        }
    }

    /// <summary>
    /// Saves a comment on one run. Data must be a plain JSON object for WorkflowRunEditModel,
    /// because unlike ClearWorkflowRuns it is not unquoted or unescaped first.
    /// </summary>
    [Route("updateWorkflowRunDetails")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> UpdateWorkflowRunDetails([FromBody] ActionPostRequestDto postRequest)
    {
        try
        {
            ArgumentException.ThrowIfNullOrEmpty(postRequest.Data, "data cannot be null");

#pragma warning disable CS8625
          (postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName) = CommonActionsWorkflows(postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName, out var _, out var subscriptionName, out var resourceGroupName, out var name, out var webSiteName);
#pragma warning restore CS8625

            // The workflow must exist before its run can be edited; a missing workflow throws on
            // the next line and ends in the 500 collection.
            DbWorkflow? dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);

            ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");

            var workflowRunEditModel = JsonSerializer.Deserialize<Models.ViewModels.WorkflowRunEditModel>(postRequest.Data);

            // Deserializing the JSON literal null gives null, which is rejected here.
            ArgumentNullException.ThrowIfNull(workflowRunEditModel, "workflowRunEditModel cannot be null");

            // Writes the comment against the run id and returns the stored run, or null when no
            // run has that id, which the next line turns into a 500.
            var dbWorkflowRun = await _workflowRunsDataAccess.UpdateRunDetailsAsync(workflowRunEditModel.WorkflowRunId, workflowRunEditModel.Comment);

            ArgumentNullException.ThrowIfNull(dbWorkflowRun, $"Workflow Run '{workflowRunEditModel.WorkflowRunId}' not found in DB");

            ApiCollectionDto? apiCollection = new()
            {
                Collection = new CollectionDto
                {
                    Items = [
                          new() {
                            // The updated run record itself is the item data, so the caller sees
                            // the saved comment without asking again.
                            Data = dbWorkflowRun
                          }
                        ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? "").FileVersion,
                }
            };

            return StatusCode(StatusCodes.Status200OK, apiCollection);
        }
        catch (Exception exc)
        {
            _logger!.LogError(exc, "Encountered error while executing UpdateWorkflowRunDetails Action on {resourceName}", postRequest.ResourceName);

            // Failures share the collection error shape used by ClearWorkflowRuns, so callers
            // handle both endpoints alike.
            return StatusCode(StatusCodes.Status500InternalServerError, new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = [
                        new ItemDto {
                            Data = new ErrorDto { Code = $"500", Title = "Error", Message = $"Encountered error while executing UpdateWorkflowRunDetails Action on {postRequest.ResourceName}. For more details please investigate the diagnostics files" },
                        }
                    ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? "").FileVersion,
                }
            });
        }
    }

    /// <summary>
    /// Disables the workflow in Azure, then records State "Disabled" in the database. Failures
    /// while resolving names or looking up the workflow give a 500 with a plain-text body. Failures
    /// of the Azure call or the database update give a 200 with an error item and the Exception
    /// template.
    /// </summary>
    [Route("disablelogicapp")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> DisableLogicApp([FromBody] ActionPostRequestDto postRequest)
    {
        try
        {
            #pragma warning disable CS8625
            (postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName) = CommonActionsWorkflows(postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName, out var subscriptionSettings, out var subscriptionName, out var resourceGroupName, out var name, out var webSiteName);
            #pragma warning restore CS8625

            DbWorkflow? dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);

            ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");

            // The collection is built before the inner try so that both the success and the
            // failure branch fill the same object.
            var collection = new CollectionDto {
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? "").FileVersion,
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Items = []
            };

            try
            {
                // An empty site name selects the Microsoft.Logic disable endpoint; otherwise the
                // workflow is switched off through its site's app settings. Every call passes a
                // credential key made by joining tenant, client id and client secret with
                // underscores.
                if (string.IsNullOrWhiteSpace(webSiteName))
                {
                    await _azureApiService.PostAsync($"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Logic/workflows/{name}/disable?api-version=2016-06-01", $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}");
                }
                else
                {
                    // Fetch current App Settings from website and update flowstate
                    var headers = new Dictionary<string?, string?> { { "commandName", "Microsoft_Azure_EMA.getAppSettings" } };

                    // The list endpoint is a POST because it returns the setting values. The whole
                    // set is read so it can be written back intact.
                    var partUrl = $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/appsettings/list?api-version=2022-03-01";
                    var appSettings = await _azureApiService.PostAsync<AppSettingsDTO>(partUrl, $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}", headers);

                    ArgumentNullException.ThrowIfNull(appSettings, "appSettings cannot be null");
                    if(appSettings != null)
                    {
                        // For example, a ResourceName of orders gives the key
                        // Workflows.orders.FlowState.
                        string key = $"Workflows.{postRequest.ResourceName}.FlowState";

                        // An existing value is overwritten; a missing key is added with the new
                        // state.
                        if (appSettings.Properties.ContainsKey(key))
                        {
                            appSettings.Properties[key] = "Disabled";
                        }
                        else
                        {
                            appSettings.Properties.Add(key, "Disabled");
                        }
                    }

                    // A PUT on config/appsettings replaces the site's whole set of settings. The
                    // full dictionary read above is therefore sent back with only the flow state
                    // changed.
                    partUrl = $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/appsettings?api-version=2022-03-01";
                    // The same header dictionary is reused, with only its value switched to the
                    // set command.
                    headers["commandName"] = "Microsoft_Azure_EMA.setAppSettings";

                    await _azureApiService.PutAsync(partUrl, $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}", headers, appSettings);
                }

                // The database is updated only after the Azure call returned without throwing, so
                // a failed disable leaves State as it was.
                dbWorkflow.State = "Disabled";
                await _workflowsDataAccess.UpdateAsync(dbWorkflow);

                collection.Items.Add(new ItemDto
                {
                    Data = new ErrorDto { Title = "Success", Message = $"The Logic App '{postRequest.ResourceName}' is now disabled"}
                });
                // The Execute template is attached on success and the Exception template on
                // failure, giving the caller its next options.
                collection.Template = GetTemplates(["Execute"]);
            }
            catch (Exception e)
            {
                // The exception is logged but not shown. The item only points to the portal,
                // and the response still carries status 200.
                _logger!.LogError(e, "Error occurred when try to Disable Logic App '{resourceName}'", postRequest.ResourceName);
                collection.Items.Add(new ItemDto {
                    Data = new ErrorDto { Title = "Error", Message = $"Unknown error, please check the Azure Portal for additional information. Can not disable the Logic App: '{postRequest.ResourceName}'"}
                });
                collection.Template = GetTemplates(["Exception"]);
            }

            ApiCollectionDto? apiCollection = new() {
				    Collection = collection
			};

            return StatusCode(StatusCodes.Status200OK, apiCollection);
        }
        catch (Exception ex)
        {
            _logger!.LogError(ex, "Error occurred when try to Disable Logic App '{resourceName}'", postRequest.ResourceName);

            var message = $"Error occurred when try to Disable Logic App '{postRequest.ResourceName}', Error: {ex.Message}";

            // This body is a plain string rather than a collection, and it includes the exception
            // message.
            return StatusCode(StatusCodes.Status500InternalServerError, "There is a problem disabling the Logic App. " + message);
        }
    }

    /// <summary>
    /// Stamps the workflow's clear time with the current UTC time, so failures before that moment
    /// stop counting in threshold checks.
    /// </summary>
    [Route("IgnoreEvaluation")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> IgnoreEvaluation([FromBody] ActionPostRequestDto postRequest)
    {
        try
        {
#pragma warning disable CS8625
            (postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName) = CommonActionsWorkflows(postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName, out var _, out var subscriptionName, out var resourceGroupName, out var name, out var webSiteName);
#pragma warning restore CS8625
            // Get Logic App
            DbWorkflow? dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);

            ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");

            // Update Clear
            dbWorkflow.ClearTime = DateTime.UtcNow;

            // The update result is checked twice: a null result and a null ClearTime after the
            // update each throw, and the catch below turns either into a 500.
            DbWorkflow updateLogicAppResult = await _workflowsDataAccess.UpdateAsync(dbWorkflow);
            
            ArgumentNullException.ThrowIfNull(updateLogicAppResult,"Encountered error while trying to update clear time for logic app: " + postRequest.ResourceName + ". result from Db Update action is null");

            if (updateLogicAppResult?.ClearTime == null)
                throw new Exception($"Encountered error while trying to update clear time for logic app: " + postRequest.ResourceName + ". Clear time is null after update");

            // http status 200
            ApiCollectionDto? apiCollections = new() {
				    Collection = new CollectionDto {
					    Items = [
						    new() {
							    // The message names the resource so the caller can confirm which
							    // workflow got the new clear time.
							    Data = new  ErrorDto { Title = $"Success", Message = $"The clear time updated successfully. Threshold evaluation for Logic App: '" + postRequest.ResourceName + "' will use clear time as part of its evaluation" },
						    }
					    ],
					    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
					    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? "").FileVersion,
				    }
			    };

            return StatusCode(StatusCodes.Status200OK, apiCollections);
        }
        catch (Exception ex)
        {
            _logger!.LogError(ex, "Encountered error while executing IgnoreEvaluation Action on Logic app for {resourceName}", postRequest.ResourceName);

            // Unlike the collection used on success, the error body here is a plain string.
            return StatusCode(StatusCodes.Status500InternalServerError, "There is a problem executing IgnoreEvaluation Action on Logic app for " + postRequest.ResourceName + ". For more details please investigate the Diagnostics files");
        }
    }

    /// <summary>
    /// Mirrors DisableLogicApp with "Enabled" and the enable endpoint. It uses the same two catch
    /// levels and the same order: the Azure change first, then the database write.
    /// </summary>
    [Route("enablelogicapp")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> EnableLogicApp([FromBody] ActionPostRequestDto postRequest)
    {
        try
        {
            #pragma warning disable CS8625
            (postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName) = CommonActionsWorkflows(postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName, out var subscriptionSettings, out var subscriptionName, out var resourceGroupName, out var name, out var webSiteName);
            #pragma warning restore CS8625

            DbWorkflow? dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);

            ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");

            var collection = new CollectionDto {
                Items = [],
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? "").FileVersion,
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
            };

            try
            {
                // An empty site name selects the Microsoft.Logic enable endpoint; otherwise the
                // flow state app setting of the host site is changed.
                if (string.IsNullOrWhiteSpace(webSiteName))
                {
                    await _azureApiService.PostAsync($"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Logic/workflows/{name}/enable?api-version=2016-06-01", $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}");
                }
                else
                {
                    // Fetch current App Settings from website and update flowstate
                    var headers = new Dictionary<string?, string?> { { "commandName", "Microsoft_Azure_EMA.getAppSettings" } };        
                    
                    var partUrl = $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/appsettings/list?api-version=2022-03-01";
                    var appSettings = await _azureApiService.PostAsync<AppSettingsDTO>(partUrl, $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}", headers);

                    ArgumentNullException.ThrowIfNull(appSettings, "appSettings cannot be null");
                    if(appSettings != null)
                    {
                        // The key follows the same Workflows.{name}.FlowState pattern as in
                        // DisableLogicApp, so both actions toggle one setting.
                        string key = $"Workflows.{postRequest.ResourceName}.FlowState";

                        if (appSettings.Properties.ContainsKey(key))
                        {
                            appSettings.Properties[key] = "Enabled";
                        }
                        else
                        {
                            appSettings.Properties.Add(key, "Enabled");
                        }
                    }

                    // The header value is switched before the URL changes. The order of these two
                    // lines does not matter, since both are used only by the PUT.
                    headers["commandName"] = "Microsoft_Azure_EMA.setAppSettings";

                    partUrl = $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/appsettings?api-version=2022-03-01";

                    // The full settings dictionary goes back in one PUT, so existing settings are
                    // kept alongside the changed flow state.
                    await _azureApiService.PutAsync(partUrl, $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}", headers, appSettings);
                }

                // State is saved only after the Azure change succeeded, keeping the database in
                // line with Azure on failure.
                dbWorkflow.State = "Enabled";
                await _workflowsDataAccess.UpdateAsync(dbWorkflow);

                collection.Items.Add(new ItemDto {
                    Data = new ErrorDto { Title = "Success", Message = $"The Logic App '{postRequest.ResourceName}' is now enabled" }
                });
                collection.Template = GetTemplates(["Execute"]);
            }
            catch (Exception e)
            {
                // As in DisableLogicApp, the failure is logged and the response stays at
                // status 200 with an error item.
                _logger!.LogError(e, "Error occurred when try to Enable Logic App '{resourceName}'", postRequest.ResourceName);
                collection.Items.Add(new ItemDto {
                    Data = new ErrorDto { Title = "Error", Message = $"Unknown error, please check the Azure Portal for additional information. Can not enable the Logic App: '{postRequest.ResourceName}'" }
                });
                collection.Template = GetTemplates(["Exception"]);
            }

            ApiCollectionDto? apiCollection = new() {
                    Collection = collection
			};

            return StatusCode(StatusCodes.Status200OK, apiCollection);
        }
        catch (Exception ex)
        {
            _logger!.LogError(ex, "Error occurred when try to Enable Logic App '{resourceName}'", postRequest.ResourceName);

            var message = $"Error occurred when try to Enable Logic App '{postRequest.ResourceName}', Error: {ex.Message}";

            // Name-resolution or lookup failures return a plain-string 500 that includes the
            // exception message.
            return StatusCode(StatusCodes.Status500InternalServerError, "Error to Enable Logic App. " + message);
        }
    }

  #endregion

}
