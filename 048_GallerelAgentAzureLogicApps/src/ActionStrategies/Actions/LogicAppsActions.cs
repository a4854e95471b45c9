/*
 * Carries out the user-facing actions on the Azure Logic App workflows this agent monitors:
 * enabling and disabling them in Azure, showing details, inactivating stale entries, editing and
 * saving per-workflow monitoring thresholds, setting a clear time, and paging through run history.
 * Each public action first resolves its input through a base-class helper, either
 * CommonActionsWorkflows or PrepareWorkflowForAnyAction, and returns that helper's ready response
 * straight away when both parts of its tuple are set. The actions then work across the Azure REST
 * service, the workflow, resource-group and run data-access objects, and the in-memory settings
 * that Save writes back to file. Results are wrapped in an ApiCollectionDto carrying a template
 * name, the request href and the assembly file version. Exceptions that escape an action's inner
 * handling are logged and turned into a 500 response.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.AzureLogicApps.ActionStrategies.Strategy;
using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Agent.Core;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;
using Gallerel.Agent.AzureLogicApps.Extensions;
using PaginationViewModel = Gallerel.Agent.AzureLogicApps.Models.ViewModels.PaginationViewModel;
using LookBackTimeSpanEnum = Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.LookBackTimeSpanEnum;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.Core.Services;
namespace Gallerel.Agent.AzureLogicApps.ActionStrategies.Actions;
// ReSharper disable once InconsistentNaming

public class LogicAppsActions : ActionStrategyBase
{
    /// <summary>
    /// Only forwards every dependency to ActionStrategyBase; the _settings, _azureApiService,
    /// data-access, _viewRenderService and _logger members used below come from there.
    /// </summary>
    public LogicAppsActions(
        IOptionsSnapshot<SettingsModel> settings,
        IViewRenderService viewRenderService,
        AzureApiService azureApiService,
        ISubscriptionsDataAccess subscriptionsDataAccess,
        IResourceGroupsDataAccess resourceGroupsDataAccess,
        IWorkflowsDataAccess workflowsDataAccess,
        IWorkflowRunsDataAccess workflowRunsDataAccess
        , IWebHostEnvironment webHostEnvironment
        , ISettingsProtectionService<SettingsModel> settingsProtectionService
        , ILogger<LogicAppsActions> logger)
        : base(
            settings,
            viewRenderService,
            azureApiService,
            subscriptionsDataAccess,
            resourceGroupsDataAccess,
            workflowsDataAccess,
            workflowRunsDataAccess,
            webHostEnvironment,
            settingsProtectionService,
            logger)
    {
    }

    // Enable Logic App
    public override async Task<(ApiCollectionDto?, HttpStatusCode)> Enable(string resourceName
        , string categoryName
        , string applicationName
        , Uri uri)
    {
        // The outer try turns anything thrown during lookup or response building into a logged
        // 500. Failures of the Azure calls are caught separately below and reported as a 200 with
        // an error item.
        try
        {
            // The helper may rewrite the three ref names. Its outputs are the subscription
            // settings plus the subscription, resource group, workflow and web site names used for
            // the database lookup and the REST paths.
            var results = CommonActionsWorkflows(ref resourceName,
                                            ref categoryName,
                                            ref applicationName,
                                            uri,
                                            out var subscriptionSettings,
                                            out var subscriptionName,
                                            out var resourceGroupName,
                                            out var name
                                            , out var webSiteName);

            // Both tuple parts being set means the helper built a ready error response. Returning
            // it unchanged stops the action before Azure or the database is touched.
            if (results.Item1 != null && results.Item2 != null)
            {
                return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(results.Item1, results.Item2.Value);
            }

            // The lookup key includes the web site name, so workflows with the same name under
            // different sites resolve to different rows.
            var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);

            if (dbWorkflow == null)
            {
                // Can't continue
                return Response_NotFound("404",
                                      "Not Found (DBWF)",
                                      $"Response from Db is null. SelectByAzureNameAsync, SubscriptionName: {subscriptionName}, ResourceGroupName: {resourceGroupName} ",
                                      uri);
            }

            // Items starts empty and gets one success or error item below. Version is the file
            // version of the assembly that contains this class, read again on each call.
            var collection = new CollectionDto
            {
                Items = [],
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion!,
                Href = uri
            };

            // This inner try keeps Azure and database failures from reaching the outer catch, so
            // the caller gets status 200 with an error message instead of a 500.
            try
            {
                // A blank web site name selects the workflow's own enable endpoint. Otherwise the
                // workflow belongs to a site, and its state is kept in that site's app settings,
                // which the else branch reads, edits and writes back.
                if (string.IsNullOrWhiteSpace(webSiteName))
                {
                    // The second argument joins tenant id, client id and client secret with
                    // underscores, the credential key form used by every Azure call in this class.
                    // No response body is read.
                    await _azureApiService.PostAsync($"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Logic/workflows/{name}/enable?api-version=2016-06-01",
                        $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}");
                }
                else
                {
                    // Part 1 - Get the current AppSettings for the WebSite

                    var headers = new Dictionary<string, string>
                    {
                        {
                            "commandName", "Microsoft_Azure_EMA.getAppSettings"
                        }
                    };

                    // The app settings are read through the list endpoint with POST, carrying the
                    // getAppSettings commandName header set just above.
                    var url =
                        $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/appsettings/list?api-version=2022-03-01";

                    // The response is deserialized into AppSettingsDTO. Its Properties dictionary
                    // is edited in place and sent back whole, so the site's other settings go back
                    // with it.
                    var appsettings =
                        await _azureApiService.PostAsync<AppSettingsDTO>(url,
                        $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}",
                        headers);

                    // Part 2 - Update the flow state in the AppSettings

                    if (appsettings != null)
                    {
                        // The key uses resourceName as the helper left it, not the name output.
                        // For a workflow named Orders the key is Workflows.Orders.FlowState.
                        var key = $"Workflows.{resourceName}.FlowState";
                        // Both branches leave the key holding "Enabled", whether or not it existed
                        // before.
                        if (appsettings.Properties.ContainsKey(key))
                        {
                            appsettings.Properties[key] = "Enabled";
                        }
                        else
                        {
                            appsettings.Properties.Add(key, "Enabled");
                        }
                    }

                    // The same headers dictionary is reused with only its commandName value
                    // switched, so the PUT carries the set command instead of the get command.
                    headers["commandName"] = "Microsoft_Azure_EMA.setAppSettings";

                    // The write goes to the appsettings resource itself, without the /list suffix
                    // used for reading.
                    url =
                        $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/appsettings?api-version=2022-03-01";

                    // Part 3 - Save the AppSettings for the WebSite

                    _ = await _azureApiService.PutAsync<AppSettingsDTO>(url,
                        $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}",
                        headers, appsettings);
                }

                // Update local database.

                dbWorkflow.State = "Enabled";
                // The local row is updated only after every Azure call has returned without
                // throwing. If one throws, control jumps to the catch and the stored State stays
                // as it was.
                await _workflowsDataAccess.UpdateAsync(dbWorkflow);

                // ErrorDto carries both success and failure messages here; only its Title,
                // "Success" or "Error", tells them apart.
                collection.Items!.Add(new ItemDto
                {
                    Data = new ErrorDto
                    {
                        Title = "Success",
                        Message = $"The Logic App '{resourceName}' is now enabled"
                    }
                });
                collection.Template = GetTemplate("Execute");
            }
            catch (Exception)
            {
                // The exception is neither logged nor shown here; the user only gets a generic
                // message pointing at the Azure Portal.
                collection.Items!.Add(new ItemDto
                {
                    Data = new ErrorDto
                    {
                        Title = "Error",
                        Message = $"Unknown error, please check the Azure Portal for additional information. Can not enable the Logic App: '{resourceName}'"
                    }
                });
                // The failure item uses the Exception template, while the success item above uses
                // Execute.
                collection.Template = GetTemplate("Exception");
            }

            // Both outcomes of the inner try reach this point and return 200 OK, so the message
            // item, not the status code, shows whether the enable worked.
            var apiCollection = new ApiCollectionDto
            {
                Collection = collection
            };

            return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(apiCollection, HttpStatusCode.OK);

        }
        catch (Exception ex)
        {
            // Structured logging fills the resourceName placeholder, and the exception message is
            // also put into the 500 response body.
            _logger.LogError(ex, "Error occurred when try to Enable Logic App '{resourceName}'", resourceName);
            var message = $"Error occurred when try to Enable Logic App '{resourceName}', Error: {ex.Message}";
            return Response_InternalServerError("500", "Error to Enable Logic App", message, uri);
        }
    }

    // Disable Logic App
    public override async Task<(ApiCollectionDto?, HttpStatusCode)> Disable(string resourceName
        , string categoryName
        , string applicationName
        , Uri uri)
    {
        // Follows the same steps as Enable, with the disable endpoint and "Disabled" as the target
        // state in Azure, in the app setting and in the database row.
        try
        {
            // As in Enable, the helper may rewrite the ref names and supplies the settings and
            // names used for the lookup and the Azure paths.
            var results = CommonActionsWorkflows(ref resourceName,
                                            ref categoryName,
                                            ref applicationName,
                                            uri,
                                            out var subscriptionSettings,
                                            out var subscriptionName,
                                            out var resourceGroupName,
                                            out var name
                                            , out var webSiteName);

            // A ready error response from the helper is returned as is, before any database or
            // Azure access.
            if (results.Item1 != null && results.Item2 != null)
            {
                return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(results.Item1, results.Item2.Value);
            }

            // Same four-part key as Enable, so a workflow is found per subscription, resource
            // group, name and web site.
            var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);

            if (dbWorkflow == null)
            {
                // Can't continue
                return Response_NotFound("404",
                                      "Not Found (DBWF)",
                                      $"Response from Db is null. SelectByAzureNameAsync, SubscriptionName: {subscriptionName}, ResourceGroupName: {resourceGroupName}",
                                      uri);
            }
            // The response collection is built before the Azure calls so that either the success
            // or the failure item can be added to it.
            var collection = new CollectionDto
            {
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion!,
                Href = uri,
                Items = []
            };

            // Failures inside this block become a 200 response with an error item rather than a
            // 500.
            try
            {
                // A blank or whitespace web site name calls the workflow's own disable endpoint;
                // otherwise the flow state is changed in the site's app settings.
                if (string.IsNullOrWhiteSpace(webSiteName))
                {
                    // Uses the underscore-joined tenant, client id and secret key; the call's
                    // result is not inspected.
                    await _azureApiService.PostAsync($"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Logic/workflows/{name}/disable?api-version=2016-06-01",
                        $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}");
                }
                else
                {
                    // Part 1 - Get the current AppSettings for the WebSite

                    var headers = new Dictionary<string, string>
                    {
                        {
                            "commandName", "Microsoft_Azure_EMA.getAppSettings"
                        }
                    };

                    // Reading goes through the list endpoint with POST and the getAppSettings
                    // command header.
                    var url =
                        $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/appsettings/list?api-version=2022-03-01";

                    // The whole settings set is fetched so that it can be written back complete
                    // after one key changes.
                    var appsettings =
                        await _azureApiService.PostAsync<AppSettingsDTO>(url,
                        $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}",
                        headers);

                    // Part 2 - Update the flow state in the AppSettings

                    if (appsettings != null)
                    {
                        // The key follows the pattern Workflows.{resourceName}.FlowState, built
                        // from resourceName as the helper left it.
                        var key = $"Workflows.{resourceName}.FlowState";
                        if (appsettings.Properties.ContainsKey(key))
                        {
                            // Both branches end with the key holding "Disabled".
                            appsettings.Properties[key] = "Disabled";
                        }
                        else
                        {
                            appsettings.Properties.Add(key, "Disabled");
                        }
                    }

                    // Here the URL is switched before the header, the reverse of Enable; both are
                    // set before the PUT, so the outcome is the same.
                    url =
                        $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/config/appsettings?api-version=2022-03-01";

                    // Switching commandName turns the reused headers into the setAppSettings
                    // command for the write.
                    headers["commandName"] = "Microsoft_Azure_EMA.setAppSettings";

                    // Part 3 - Save the AppSettings for the WebSite

                    _ = await _azureApiService.PutAsync<AppSettingsDTO>(url,
                        $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}",
                        headers, appsettings);
                }

                // Update local database.

                dbWorkflow.State = "Disabled";
                // The database State changes only after the Azure calls have returned without
                // throwing.
                await _workflowsDataAccess.UpdateAsync(dbWorkflow);

                // The success message goes out as an ErrorDto titled "Success".
                collection.Items.Add(new ItemDto
                {
                    Data = new ErrorDto
                    {
                        Title = "Success",
                        Message = $"The Loic App '{resourceName}' is now disabled"
                    }
                });
                collection.Template = GetTemplate("Execute");

            }
            catch (Exception)
            {
                // The exception is not logged here; the user is sent to the Azure Portal with a
                // generic message.
                collection.Items.Add(new ItemDto
                {
                    Data = new ErrorDto
                    {
                        Title = "Error",
                        Message = $"Unknown error, please check the Azure Portal for additional information. Can not disable the Logic App: '{resourceName}'"
                    }
                });
                // Disable's failure item uses the Execute template, where Enable uses Exception
                // for the same case.
                collection.Template = GetTemplate("Execute");
            }

            // Both outcomes of the inner try are wrapped here and returned with status 200.
            var apiCollection = new ApiCollectionDto
            {
                Collection = collection
            };

            return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(apiCollection, HttpStatusCode.OK);

        }
        catch (Exception ex)
        {
            // The exception is logged with resourceName as a structured value, and its message is
            // added to the 500 body.
            _logger.LogError(ex, "Error occurred when try to Disable Logic App '{resourceName}'", resourceName);
            var message = $"Error occurred when try to Disable Logic App '{resourceName}', Error: {ex.Message}";
            return Response_InternalServerError("500", "There is a problem disabling the Logic App", message, uri);
        }
    }

    // Get details for Logic App
    public override async Task<(ApiCollectionDto?, HttpStatusCode)> Details(string resourceName
        , string categoryName
        , string applicationName
        , Uri uri)
    {
        // Builds the details view; any exception outside the diagnostics load becomes a 500 whose
        // body holds the raw exception message.
        try
        {
            // This helper yields database entities (subscription, resource group, workflow)
            // instead of names. The code below dereferences them with the null-forgiving operator
            // once the error check has passed.
            var results = PrepareWorkflowForAnyAction(ref resourceName,
                                                      ref categoryName,
                                                      ref applicationName,
                                                      uri,
                                                      out var subscriptionSettings,
                                                      out var dbSubscription,
                                                      out var dbResourceGroup,
                                                      out var dbWorkflow);

            // A ready error response from the helper ends the action here.
            if (results.Item1 != null && results.Item2 != null)
            {
                return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(results.Item1, results.Item2.Value);
            }

            // A missing ClearTime stays null. A present one is converted to server local time and
            // formatted with the configured culture.
            string? localClearDateTime = null;
            if (dbWorkflow!.ClearTime.HasValue)
            {
                localClearDateTime = dbWorkflow.ClearTime.Value.ToLocalTime().ToFormattedDateTime(this._settings.CultureInfo);
            }
            // ShowDisableInConfig is true only when InternalStatus equals ActiveInConfig exactly,
            // the same test Inactivate uses before it allows inactivation.
            var viewModel = new WorkflowDetailsViewModel()
            {
                SubscriptionName = dbSubscription!.AzureName,
                SubscriptionId = $"{dbSubscription.AzureId}",
                Name = dbWorkflow.GetName(),
                WebSiteName = dbWorkflow.WebSiteName,
                Kind = dbWorkflow.Kind,
                LinkToAzure = dbWorkflow.LinkToDetails,
                ResourceGroupName = dbResourceGroup.GetName(),
                WorkflowLocation = await GetLocationDisplayNameAsync(subscriptionSettings, dbWorkflow.Location),
                State = dbWorkflow.State,
                ClearTime = localClearDateTime,
                ShowDisableInConfig = dbWorkflow.InternalStatus == InternalStatus.ActiveInConfig,
            };

            // Starts from the Global wording and is overwritten below when a specific settings
            // entry matches this workflow.
            viewModel.MonitoringTitle = "This Workflow is using the global Monitoring configuration";
            viewModel.MonitoringText = "Global";

            // An entry matches on short name and resource group name, plus either an equal web
            // site or a web site empty on both sides. An entry with WebSite "" matches a workflow
            // whose WebSiteName is null through the IsNullOrEmpty branch.
            var specific = subscriptionSettings.Workflows.SpecificWorkflowSettings.FirstOrDefault(wf => wf.ShortName.EqualsTo(dbWorkflow.ShortName)
                                                                              && wf.ResourceGroupName.EqualsTo(dbResourceGroup.Name)
                                                                              && (wf.WebSite.EqualsTo(dbWorkflow.WebSiteName)
                                                                                  || (string.IsNullOrEmpty(wf.WebSite) && string.IsNullOrEmpty(dbWorkflow.WebSiteName))));

            // Any matching entry counts as Specific, whatever its UseGlobalThresholds value.
            if (specific != null)
            {
                viewModel.MonitoringTitle = "This Workflow is using a specific Monitoring configuration";
                viewModel.MonitoringText = "Specific";
            }

            // Created and changed times get the same local-time formatting as the clear time. When
            // missing, the formatted property is left unset.
            if (dbWorkflow.AzureCreatedTime.HasValue)
            {
                viewModel.CreatedTimeFormatted = dbWorkflow.AzureCreatedTime.Value.ToLocalTime().ToFormattedDateTime(this._settings.CultureInfo);
            }

            if (dbWorkflow.AzureChangedTime.HasValue)
            {
                viewModel.ChangedTimeFormatted = dbWorkflow.AzureChangedTime.Value.ToLocalTime().ToFormattedDateTime(this._settings.CultureInfo);
            }

            // Diagnostics come from a separate lookup. If it throws, the error is logged and the
            // page still renders without diagnostics instead of failing the whole request.
            try
            {
                viewModel.Diagnostics.AddRange(await GetDiagnosticsListAsync(subscriptionSettings, dbResourceGroup, dbWorkflow));
            }
            catch (Exception exd)
            {
                _logger.LogError(exd, "There is a problem to load the diagnostics for workflow: {viewModel.SubscriptionName}. It may have been deleted in Azure", viewModel.SubscriptionName);
            }

            // Diagnostics are sorted by Name with string.CompareTo, which is culture-sensitive;
            // the Any check skips sorting when the list is empty.
            if (viewModel.Diagnostics.Any())
            {
                viewModel.Diagnostics.Sort((a, b) => a.Name.CompareTo(b.Name));
            }

            // The response holds a single item whose data is the view model, rendered with the
            // WorkflowDetails template.
            var apiCollection = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items =
                    [
                        new ItemDto
                        {
                            Data = viewModel
                        }
                    ],
                    Template = GetTemplate("WorkflowDetails"),
                    Href = uri,
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()!)!.Location).FileVersion!
                }
            };

            // The details page is returned with status 200.
            return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(apiCollection, HttpStatusCode.OK);

        }
        catch (Exception ex)
        {
            // The raw exception message goes into the 500 body, unlike Enable, which prefixes its
            // own text.
            _logger.LogError(ex, "Error occurred when try to get details for Logic App '{resourceName}'", resourceName);
            return Response_InternalServerError("500", "There is a problem getting the details for the Logic App", ex.Message, uri);
        }
    }

    // Inactivate Logic App
    public override async Task<(ApiCollectionDto?, HttpStatusCode)> Inactivate(string resourceName
        , string categoryName
        , string applicationName
        , Uri uri)
    {
        // Marks a workflow entry for removal on the next synchronization; it makes no Azure call.
        try
        {
            // StandardUrlEncoded runs on the three names before the common helper, which then
            // receives whatever it leaves. Inactivate is the only action in this class that does
            // this step.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
            
            // The subscription settings output is discarded because no Azure call happens here.
            var results = CommonActionsWorkflows(ref resourceName,
                                            ref categoryName,
                                            ref applicationName,
                                            uri,
                                            out _,
                                            out var subscriptionName,
                                            out var resourceGroupName,
                                            out var name
                                            , out var webSiteName);

            // A ready error response from the helper is returned unchanged.
            if (results.Item1 != null && results.Item2 != null)
            {
                return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(results.Item1, results.Item2.Value);
            }

            // The row is looked up by the same four-part key as in Enable and Disable.
            var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);

            // With no matching row there is nothing to inactivate, so the action returns 404.
            if (dbWorkflow == null)
            {
                // Can't continue
                return Response_NotFound("404",
                                      "Not Found (DBWF)",
                                      $"Response from Db is null. SelectByAzureNameAsync, SubscriptionName: {subscriptionName}, ResourceGroupName: {resourceGroupName} ",
                                      uri);
            }

            // Only a status exactly equal to ActiveInConfig passes. A missing flag, or
            // ActiveInConfig combined with any other flag, gets the 400 response.
            if (dbWorkflow.InternalStatus != InternalStatus.ActiveInConfig)
            {
                return Response_BadRequest("1",
                    "Input data incorrect",
                    "You cannot inactivate a Logic App that still exists in Azure. To properly remove the Logic App, please use the filter, or Exclude the Resource",
                    uri);
            }
            
            // Remove InConfig status
            dbWorkflow.InternalStatus &= ~InternalStatus.ActiveInConfig;

            // Having passed the check, the status equalled ActiveInConfig, so clearing that flag
            // leaves the value 0. The row is then saved with that status.
            await _workflowsDataAccess.UpdateAsync(dbWorkflow);

            // The success message names dbWorkflow.Name rather than the incoming resourceName.
            var apiCollection = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items =
                    [
                        new ItemDto
                        {
                            Data = new ErrorDto { Title = "Success", Message = $"The Logic App '{dbWorkflow.Name}' is now inactive and will be removed on the next synchronization" }
                        }
                    ],
                    Template = GetTemplate("Execute"),
                    Href = uri,
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()!)!.Location).FileVersion!
                }
            };

            // A successful inactivation is returned with status 200 and the Execute template.
            return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(apiCollection, HttpStatusCode.OK);

        }
        catch (Exception ex)
        {
            // The exception is logged and its raw message is returned in the 500 body.
            _logger.LogError(ex, "Error occurred when try to inactivate Logic App '{resourceName}'", resourceName);
            return Response_InternalServerError("500", "There is a problem inactivating the Logic App", ex.Message, uri);
        }
    }

    // Edit specific threshold
    public override Task<(ApiCollectionDto?, HttpStatusCode)> Edit(string resourceName
        , string categoryName
        , string applicationName
        , Uri uri)
    {
        // Edit has no await. Every path returns a completed task through Task.FromResult, so
        // exceptions are caught here synchronously instead of being stored in the task.
        try
        {
            // Uses the entity-returning helper because the form needs the database subscription,
            // resource group and workflow.
            var results = PrepareWorkflowForAnyAction(ref resourceName,
                                                      ref categoryName,
                                                      ref applicationName,
                                                      uri,
                                                      out var subscriptionSettings,
                                                      out var dbSubscription,
                                                      out var dbResourceGroup,
                                                      out var dbWorkflow);

            // The helper's ready error response is wrapped in a completed task.
            if (results.Item1 != null && results.Item2 != null)
            {
                return Task.FromResult<(ApiCollectionDto?, HttpStatusCode)>(new ValueTuple<ApiCollectionDto?, HttpStatusCode>(results.Item1, results.Item2.Value));
            }

            // The flag stays false when a specific entry exists and is set to true only when a
            // default entry is built below.
            var hasSpecificLocalConfiguration = false;
            // An entry matches on resource group name, on resourceName as the short name, and on
            // the web site rule used in Details: equal, or empty on both sides.
            var workflowSettings =
                subscriptionSettings != null
                    ? subscriptionSettings.Workflows.SpecificWorkflowSettings.FirstOrDefault(
                        f => f.ResourceGroupName.EqualsTo(dbResourceGroup?.Name)
                             && f.ShortName.EqualsTo(resourceName)
                             && (f.WebSite.EqualsTo(dbWorkflow.WebSiteName)
                                 || (string.IsNullOrEmpty(f.WebSite) && string.IsNullOrEmpty(dbWorkflow.WebSiteName))))
                    : null;

            // Creates a new
            if (workflowSettings == null)
            {
                // The default entry copies the global workflow thresholds and description, sets
                // UseGlobalThresholds to true and leaves the clear time empty. The
                // MaxInvocationCount fields keep whatever SpecificWorkflowSetting initializes. The
                // entry only fills the form and is not added to the settings; Save adds one.
                workflowSettings = new SpecificWorkflowSetting
                {
                    LookbackTimeSpan = subscriptionSettings!.Workflows.LookbackTimeSpan,
                    DurationWarning = subscriptionSettings.Workflows.DurationWarning,
                    DurationError = subscriptionSettings.Workflows.DurationError,
                    MaxExecutionCountError = subscriptionSettings.Workflows.MaxExecutionCountError,
                    MaxExecutionCountWarning = subscriptionSettings.Workflows.MaxExecutionCountWarning,
                    MinExecutionCountError = subscriptionSettings.Workflows.MinExecutionCountError,
                    MinExecutionCountWarning = subscriptionSettings.Workflows.MinExecutionCountWarning,
                    Description = subscriptionSettings.Workflows.Description,
                    ClearDateTimeUTC = null,
                    ShortName = resourceName,
                    WebSite = dbWorkflow.WebSiteName,
                    UseGlobalThresholds = true                
                };
                hasSpecificLocalConfiguration = true; // It fell back on Global - Specific so we need to flag this as a new entry
            }

            // Populate clear filter box when not available
            var clearFilterBoxContent = dbWorkflow.ClearTime.HasValue ? dbWorkflow.ClearTime.Value.ToFormattedDateTime(_settings.CultureInfo) : "";

            // Data is an anonymous object built only for this response. clearTime is formatted
            // without the local-time conversion Details applies.
            var apiCollection = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>
                    {
                        new ItemDto
                        {
                            // useGlobalThreshold is "checked" or an empty string, ready to use as
                            // a checkbox attribute. lookbackIntervals marks the current span as
                            // the selected option.
                            Data = new
                            {
                                hasSpecificLocalConfiguration,
                                settings = new
                                    {
                                        displayName = resourceName,
                                        azurePortalLink = dbWorkflow.LinkToDetails,
                                        description = workflowSettings.Description,
                                        clearTime = clearFilterBoxContent,
                                        useGlobalThreshold = workflowSettings.UseGlobalThresholds ? "checked" : ""
                                    },
                                thresholds = new WorkflowThresholds
                                {
                                    MaxExecutionCountWarning = workflowSettings.MaxExecutionCountWarning,
                                    MaxExecutionCountError = workflowSettings.MaxExecutionCountError,
                                    MinExecutionCountWarning = workflowSettings.MinExecutionCountWarning,
                                    MinExecutionCountError = workflowSettings.MinExecutionCountError,
                                    DurationError = workflowSettings.DurationError,
                                    DurationWarning = workflowSettings.DurationWarning,
                                    MaxInvocationCountError = workflowSettings.MaxInvocationCountError,
                                    MaxInvocationCountWarning = workflowSettings.MaxInvocationCountWarning
                                },
                                lookbackIntervals = GetLookBackIntervals(workflowSettings.LookbackTimeSpan),
                                interpretation = new
                                {
                                    integration = dbSubscription.DisplayName,
                                    site = dbWorkflow.WebSiteName,
                                    resourceName = dbResourceGroup.Name,
                                    description = workflowSettings.Description
                                }
                            }
                        }
                    },

                    Template = GetTemplate("WorkflowEdit"),
                    Href = uri,
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()!)!.Location).FileVersion!
                }
            };

            // Success is also returned as a completed task with status 200.
            return Task.FromResult<(ApiCollectionDto?, HttpStatusCode)>(new ValueTuple<ApiCollectionDto?, HttpStatusCode>(apiCollection, HttpStatusCode.OK));
        }
        catch (Exception ex)
        {
            // Logging keeps the details, and the user is pointed to the diagnostics file instead
            // of seeing the exception message.
            _logger.LogError(ex, "Encountered error while executing Edit Action on Logic app for {resourceName}", resourceName);
            return Task.FromResult<(ApiCollectionDto?, HttpStatusCode)>
                        (
                            Response_InternalServerError("500",
                                                        "Error",
                                                        $"Encountered error while executing Edit Action on Logic app for {resourceName}. Please review the diagnostics file for additional information",
                                                        uri)
                        );
        }
    }

    // Save specific threshold from Edit Modal

    public override async Task<(ApiCollectionDto?, HttpStatusCode)> Save(string resourceName
        , string categoryName
        , string applicationName
        , string data
        , Uri uri)
    {
        // Saves the edit form. A JSON, parse or save failure becomes a 500, and an invalid clear
        // time becomes a 400.
        try
        {
            // The helper supplies the database entities used to match and fill the specific
            // settings entry.
            var results = PrepareWorkflowForAnyAction(ref resourceName,
                                                      ref categoryName,
                                                      ref applicationName,
                                                      uri,
                                                      out var subscriptionSettings,
                                                      out var dbSubscription,
                                                      out var dbResourceGroup,
                                                      out var dbWorkflow);

            // A ready error response from the helper ends the action before anything is parsed or
            // changed.
            if (results.Item1 != null && results.Item2 != null)
            {
                return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(results.Item1, results.Item2.Value);
            }

            // data holds the WorkflowThresholds JSON from the edit modal. Malformed JSON throws
            // and ends in the 500 below, and the literal null gives a null result, which is
            // handled next.
            var functionThresholds = JsonSerializer.Deserialize<WorkflowThresholds>(data);

            // ThrowIfNull turns a null result into an ArgumentNullException, which the outer catch
            // reports as a 500.
            ArgumentNullException.ThrowIfNull(functionThresholds, $"Encountered error while trying to deserialize data for Logic App: {resourceName} from the Edit Modal. functionThresholds is null");

            // DateTime.MinValue stands for "no clear time". A blank input skips parsing, keeps
            // this value and is stored as null further down.
            var clearDateTime = DateTime.MinValue;
            // TryParse without a culture argument uses the current culture. A non-blank value it
            // cannot parse returns 400 before any setting is changed.
            if (!string.IsNullOrWhiteSpace(functionThresholds.ClearDateTimeUTC) && !DateTime.TryParse(functionThresholds.ClearDateTimeUTC, out clearDateTime))
            {
                return Response_BadRequest("400", "Bad input", $"ClearDateTimeUTC is not a valid DateTime. ClearDateTimeUTC='{functionThresholds.ClearDateTimeUTC}'", uri);
            }

            // The subscription is taken from _settings, the same object SaveSettingsFile writes,
            // matched on the Azure id of the database subscription.
            var subscription = _settings.Subscriptions.FirstOrDefault(s => s.GetAzureId == dbSubscription?.AzureId);

            // If no configured subscription has that Azure id, ThrowIfNull raises an exception
            // that ends as a 500.
            ArgumentNullException.ThrowIfNull(subscription, $"Encountered error while trying to retrieve Subscription Settings for Logic App: {resourceName} from the database. subscription is null");

            // Uses the same matching rule as Edit, so the entry Edit showed is the one updated
            // here.
            var specificWorkflow = subscription?.Workflows.SpecificWorkflowSettings.FirstOrDefault(
                f => f.ResourceGroupName.EqualsTo(dbResourceGroup?.Name)
                     && f.ShortName.EqualsTo(resourceName)
                     && (f.WebSite.EqualsTo(dbWorkflow.WebSiteName)
                         || (string.IsNullOrEmpty(f.WebSite) && string.IsNullOrEmpty(dbWorkflow.WebSiteName))));

            // New configuration
            if (specificWorkflow == null)
            {
                // A new entry is added to the live list before its fields are set. If a later step
                // throws, SaveSettingsFile is not reached in this call.
                specificWorkflow = new SpecificWorkflowSetting();
                subscription?.Workflows.SpecificWorkflowSettings.Add(specificWorkflow);
            }

            // UseGlobalThresholds is stored as sent, and all threshold values below are saved as
            // well, whichever way it is set.
            specificWorkflow.UseGlobalThresholds = functionThresholds.UseGlobalThresholds; // This is set due to special case that changes the view
            specificWorkflow.MaxExecutionCountError = functionThresholds.MaxExecutionCountError;
            specificWorkflow.MaxExecutionCountWarning = functionThresholds.MaxExecutionCountWarning;
            specificWorkflow.MaxInvocationCountError = functionThresholds.MaxInvocationCountError;
            specificWorkflow.MaxInvocationCountWarning = functionThresholds.MaxInvocationCountWarning;
            specificWorkflow.MinExecutionCountError = functionThresholds.MinExecutionCountError;
            specificWorkflow.MinExecutionCountWarning = functionThresholds.MinExecutionCountWarning;
            // The identity fields are written on every save, so a new entry is found by the Edit
            // and Save lookups next time: short name, web site and resource group name.
            specificWorkflow.ShortName = resourceName;
            specificWorkflow.WebSite = dbWorkflow.WebSiteName;
            specificWorkflow.ResourceGroupName = dbResourceGroup.Name;
            specificWorkflow.DurationError = functionThresholds.DurationError;
            specificWorkflow.DurationWarning = functionThresholds.DurationWarning;
            // Turns the MinValue marker back into null, so a blank clear time clears any earlier
            // value.
            specificWorkflow.ClearDateTimeUTC = clearDateTime == DateTime.MinValue ? null : clearDateTime;
            specificWorkflow.Description = functionThresholds.Description;
            // Enum.Parse accepts an enum member name or a numeric string. A null value, or a name
            // the enum does not define, throws and ends as a 500 before the file is written.
            specificWorkflow.LookbackTimeSpan = Enum.Parse<LookBackTimeSpanEnum>(functionThresholds.LookbackTimeSpan);

            // The whole settings object, including the changed or added entry, is persisted here.
            await SaveSettingsFile(_settings);
            
            // The response holds only an ExecutedActionMessage with StatusOk set to true, and no
            // template.
            var apiCollection = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items =
                    [
                        new ItemDto
                        {
                            Data = new ExecutedActionMessage
                            {
                                StatusOk = true
                            }
                        }
                    ],
                    Href = uri,
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()!)!.Location).FileVersion!
                }
            };

            return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(apiCollection, HttpStatusCode.OK);
        }
        catch (Exception ex)
        {
            // Logs with resourceName as a structured value, and the 500 body includes the
            // exception message.
            _logger.LogError(ex, "Encountered error while trying to save the specfic Monitoring threshold for Workflow: {resourceName}", resourceName);
            var message = $"There is a problem to save the specfic Monitoring threshold for Workflow: '{resourceName}'. Message: {ex.Message}.";
            return Response_InternalServerError("500", "Exception", 
                $"{message} Please review the diagnostics file for additional information.", uri);
        }
    }

    /// <summary>
    /// Sets the workflow's clear time to the current UTC time. The success message says threshold
    /// evaluation will use that clear time.
    /// </summary>
    public override async Task<(ApiCollectionDto?, HttpStatusCode)> IgnoreEvaluation(string resourceName, string categoryName, string applicationName, Uri uri)
    {
        // Any exception, including a failed or empty update, ends in the logged 500 below.
        try
        {
            // The settings output is discarded because only the database is touched here.
            var results = CommonActionsWorkflows(ref resourceName,
                                            ref categoryName,
                                            ref applicationName,
                                            uri,
                                            out _,
                                            out var subscriptionName,
                                            out var resourceGroupName,
                                            out var name
                                            , out var webSiteName);

            // A ready error response from the helper is returned unchanged.
            if (results.Item1 != null && results.Item2 != null)
            {
                return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(results.Item1, results.Item2.Value);
            }

            // The row is looked up by the same four-part key as the other name-based actions.
            var dataDbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);

            // Without a row there is no clear time to set, so the action returns 404.
            if (dataDbWorkflow == null)
            {
                // Can't continue
                return Response_NotFound("404",
                                      "Not Found (DBWF)",
                                      $"Response from Db is null. SelectByAzureNameAsync, SubscriptionName: {subscriptionName}, ResourceGroupName: {resourceGroupName} ",
                                      uri);
            }

            // The clear time is stored in UTC; Details and the history view convert it to local
            // time only for display.
            dataDbWorkflow.ClearTime = DateTime.UtcNow;

            // UpdateAsync returns the stored entity, and the checks below run on that returned
            // entity rather than on the one passed in.
            var dbWorkflow = await _workflowsDataAccess.UpdateAsync(dataDbWorkflow);

            // A null result from the update becomes an ArgumentNullException and ends as a 500.
            ArgumentNullException.ThrowIfNull(dbWorkflow, $"Encountered error while trying to update clear time for logic app: {resourceName}. result from Db Update action is null");

            // A stored entity without a clear time is treated as a failed update.
            if (!dbWorkflow.ClearTime.HasValue)
            {
                throw new Exception($"Encountered error while trying to update clear time for logic app: {resourceName}. Clear time is null after update");
            }

            // The success message is returned without a template.
            var apiCollection = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items =
                    [
                        new ItemDto
                        {
                            Data = new ErrorDto { Title = "Success", Message = $"The clear time updated successfully. Threshold evaluation for Logic App: '{resourceName}' will use clear time as part of its evaluation" }
                        }
                    ],
                    Href = uri,
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()!)!.Location).FileVersion!
                }
            };

            return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(apiCollection, HttpStatusCode.OK);
        }
        catch (Exception ex)
        {
            // The user is pointed to the diagnostics file, and the exception itself is only
            // logged.
            _logger.LogError(ex, "Encountered error while executing IgnoreEvaluation Action on Logic app for {resourceName}", resourceName);
            return Response_InternalServerError("500", "Error",
                $"Encountered error while executing IgnoreEvaluation Action on Logic app for {resourceName}. Please review the diagnostics file for additional information",
                uri);
        }
    }

    // Get history runs for a workflow
    public override async Task<(ApiCollectionDto?, HttpStatusCode)> WorkflowRunsHistory(string resourceName, string categoryName, string applicationName, int page, string dateTimeFrom, string dateTimeTo, string statusCodeIds, Uri uri)
    {
        // Builds one page of run history with filters. Missing database rows return 404, and other
        // failures return 500.
        try
        {
            // The settings output is needed here for the resource group lookup, the portal link
            // and the log settings.
            var results = CommonActionsWorkflows(ref resourceName,
                                            ref categoryName,
                                            ref applicationName,
                                            uri,
                                            out var subscriptionSettings,
                                            out var subscriptionName,
                                            out var resourceGroupName,
                                            out var name
                                            , out var webSiteName);

            // A ready error response from the helper is returned unchanged.
            if (results.Item1 != null && results.Item2 != null)
            {
                return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(results.Item1, results.Item2.Value);
            }

            // dateTimeSearch is never changed, so CurrentSearch is always DateTime.MinValue.
            var dateTimeSearch = DateTime.MinValue;
            // The workflow row supplies the WorkflowId that the run queries filter on.
            var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);

            if (dbWorkflow == null)
            {
                // Can't continue
                return Response_NotFound("404",
                                      "Not Found (DBWF)",
                                      $"Response from Db is null. SelectByAzureNameAsync, SubscriptionName: {subscriptionName}, ResourceGroupName: {resourceGroupName} ",
                                      uri);
            }

            // The resource group is looked up by subscription Azure id and name; it supplies the
            // resource group portal link.
            var dbResourceGroup = await _resourceGroupsDataAccess.SelectByNameAsync(subscriptionSettings.GetAzureId, resourceGroupName);

            // A missing resource group row returns 404 before any run is read.
            if (dbResourceGroup == null)
            {
                // Can't continue
                return Response_NotFound("404",
                                      "Not Found (DBRG)",
                                      $"Response from Db is null. SelectByNameAsync, SubscriptionName: {subscriptionSettings.GetAzureId}, ResourceGroupName: {resourceGroupName} ",
                                      uri);
            }
            
            // A single timestamp feeds both defaults, so they are measured from the same instant.
            var dateTimeNow = DateTime.UtcNow;
            // When no "from" is given, the default is three months back from the current UTC time.
            // For example, run on 15 May gives 15 February.
            var filterDateTimeFrom = !string.IsNullOrEmpty(dateTimeFrom) ? TryParseUtcDateTimeToSearch(dateTimeFrom, true) : dateTimeNow.AddMonths(-3);
            // The default end is one day ahead minus 10 ticks (one microsecond): at 10:00:00 UTC
            // it is 09:59:59.999999 UTC the next day. When a given value cannot be parsed, the
            // parser falls back to the current time instead.
            var filterDateTimeTo = !string.IsNullOrEmpty(dateTimeTo) ? TryParseUtcDateTimeToSearch(dateTimeTo, false) : dateTimeNow.AddDays(1).AddTicks(-10);

            // string ids to stauts codesid
            var listOfStatusCodes = new List<int>();
            // An empty or unparsable id string gives an empty list, which is passed on as the
            // status filter.
            listOfStatusCodes = TryParseStatusCodeIds(statusCodeIds);

            // Count all runs and pick the last n=25 runs
            var totalNumberOfItems = await _workflowRunsDataAccess.CountWorkflowRunsAsync(dbWorkflow.WorkflowId, filterDateTimeFrom, filterDateTimeTo, listOfStatusCodes);

            // The count and the page query use the same workflow, date range and status filters,
            // so the total fits the rows returned. The page size of 25 must match the one given to
            // PaginationViewModel.
            var workflowRuns = await _workflowRunsDataAccess.SelectWorkflowRunsAsync(
                dbWorkflow.WorkflowId
                , 25  // 25 items
                , page //Selected page in UI
                , filterDateTimeFrom
                , filterDateTimeTo
                , listOfStatusCodes);

            // A null run list is treated as not found, and the 404 message lists the query inputs.
            if (workflowRuns == null)
            {
                // Can't continue
                return Response_NotFound("404",
                                      "Not Found (DBWFRUN)",
                                      $"Response from Db is null. SelectWorkflowRunsAsync, WorkflowId: {dbWorkflow.WorkflowId}, Page: {page}, FilterDateTimeFrom: {filterDateTimeFrom}, FilterDateTimeTo: {filterDateTimeTo}, ListOfStatusCodes: {listOfStatusCodes} ",
                                      uri);
            }

            // Rows are built from the runs of this page only.
            var itemsList = new List<object>();

            for (var i = 0; i < workflowRuns.Count; i++)
            {
                // CreateRunRow receives the run, its index within the page and the web site name.
                itemsList.Add(this.CreateRunRow(workflowRuns[i], i, webSiteName));
            }

            // The total count, the page number and a page size of 25 describe the pages; for 60
            // matching runs that is three pages, the last holding 10.
            var pagination = new PaginationViewModel(totalNumberOfItems, page, 25);

            // The pages are generated before the pagination object is placed in the response.
            pagination.GeneratePages();

            // The clear time is shown in server local time with the configured culture, or left
            // null when not set.
            string? localClearDateTime = null;
            if (dbWorkflow.ClearTime.HasValue)
            {
                localClearDateTime = dbWorkflow.ClearTime.Value.ToLocalTime().ToFormattedDateTime(
                        this._settings.CultureInfo);
            }

            // The enabled icon and title are the default. Only a State equal to "Disabled"
            // switches to the stop icon, so any other state shows as enabled.
            var flowState = "<i class=\"far fa-fw fa-play-circle text-success\"></i>"; // class="far fa-fw fa-play-circle text-success">
            var flowStateTitle = "This workflow is Enabled"; // title Flow State

            if (dbWorkflow.State.EqualsTo("Disabled"))
            {
                flowState = "<i class=\"far fa-fw fa-stop-circle text-danger\"></i>";
                flowStateTitle = "This workflow is Disabled";
            }

            // The model is an anonymous object. Items are sorted newest first by startTime within
            // the current page only, and UseMultipleIntegrations is true when a web site name is
            // present.
            var responseData = new
            {
                DisplayName = dbWorkflow.GetName(),
                AzurePortalLink = dbWorkflow.LinkToDetails,
                IntegrationName = subscriptionSettings.Name,                
                IntegrationLink = $"https://portal.azure.com/#resource/subscriptions/{subscriptionSettings.GetAzureId}/",
                ResourceGroupName = resourceGroupName,
                ResourceGroupLink = dbResourceGroup?.LinkToDetails,
                LogActivity = subscriptionSettings.Log.Enabled,
                LogAgentId = subscriptionSettings.Log.LogAgentId,
                pagination,
                LastStatuses = Gallerel.Agent.AzureLogicApps.Models.ViewModels.WorkflowRunsStatus.GetWorkflowRunsStatus().OrderBy(run => run.Status),
                ClearDateTimeUTC = localClearDateTime,
                FlowState = flowState,
                FlowStateTitle = flowStateTitle,
                Items = SortDesc(itemsList, "startTime"),
                CurrentSearch = dateTimeSearch,
                RunStatusCodeIds = listOfStatusCodes,
                FilterDateTimeFrom = filterDateTimeFrom,
                FilterDateTimeTo = filterDateTimeTo,
                UseMultipleIntegrations = !string.IsNullOrWhiteSpace(webSiteName),
                StatelessWorkflow = dbWorkflow.Kind.EqualsTo("Stateless"),
                WorkflowKind = dbWorkflow.Kind
            };

            // The history page is returned as one item rendered with the ViewHistoryWorkflowRuns
            // template.
            var apiCollection = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items =
                    [
                        new ItemDto
                        {
                            Data = responseData
                        }
                    ],
                    Template = GetTemplate("ViewHistoryWorkflowRuns"),
                    Href = uri,
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType()!)!.Location).FileVersion!
                }
            };

            return new ValueTuple<ApiCollectionDto?, HttpStatusCode>(apiCollection, HttpStatusCode.OK);

        }
        catch (Exception ex)
        {
            // The exception is logged, and the response tells the user to check the diagnostics
            // file.
            _logger.LogError(ex, "Encountered error while executing WorkflowRunsHistory Action on Logic app for {resourceName}", resourceName);
            return Response_InternalServerError("500", "Error",
                $"Encountered error while executing WorkflowRunsHistory Action on Logic app for {resourceName}. Please review the diagnostics file for additional information",
                uri);
        }
    }

    /// <summary>
    /// Reflection reads the named public property from each row's runtime type, so every row must
    /// expose a property with exactly that name. Values are compared with the default comparer and
    /// a new list is returned.
    /// </summary>
    private List<object> SortDesc(List<object> input, string property)
    {
        return input.OrderByDescending(p => p.GetType().GetProperty(property).GetValue(p, null))
                                               .ToList();
    }

    /// <summary>
    /// Parses with the invariant culture and no style flags. A result without an offset is treated
    /// as server local time by ToUniversalTime and shifted to UTC. When parsing fails, a from value
    /// falls back to three months ago and a to value to the current UTC time.
    /// </summary>
    private DateTime TryParseUtcDateTimeToSearch(string dateTime, bool from)
    {       
        try
        {
            // TryParse returns false on bad input instead of throwing, so the catch only covers
            // other failures.
            if (DateTime.TryParse(dateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDateTimeInput))
            {
                return parsedDateTimeInput.ToUniversalTime();
            }
        }
        catch (Exception ex)
        {
            // The log text mentions the three-month fallback even when the to value is the one
            // being parsed.
            _logger.LogError(ex, "Failed to parse the date time to search for. As a fallback, default value is 3 months");
        }

        return from ? DateTime.UtcNow.AddMonths(-3) : DateTime.UtcNow;
    }

    /// <summary>
    /// Reads a comma-separated list of integer ids. "1,3" gives [1, 3] and " 1, 3" also works
    /// because int.Parse allows surrounding spaces. "1,x" or "1,,3" throws, is logged and gives an
    /// empty list, so one bad id drops the whole filter.
    /// </summary>
    private List<int> TryParseStatusCodeIds(string statusCodeIds)
    {
        // An empty or null string means no status filter and skips parsing.
        if (String.IsNullOrEmpty(statusCodeIds))
        {
            return new List<int>();
        }

        try
        {
            // A single value with no comma yields a one-element list.
            var idValues = statusCodeIds.Split(',');
            return idValues.Select(int.Parse).ToList();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to parse the status code ids. As a fallback, default value is Empty list of Ids");
        }

        return new List<int>();
    }

    /// <summary>
    /// Builds dropdown options from LookBack.LookbackTimeSpans, using each value as the text and
    /// each key as the value. If the given enum's numeric value is 3, only the entry with key 3
    /// gets "selected".
    /// </summary>
    private List<object> GetLookBackIntervals(LookBackTimeSpanEnum LookbackTimeSpan)
    {

        var list = new List<object>();
        // Options keep the enumeration order of the LookbackTimeSpans collection.
        foreach (var pair in Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.LookBack.LookbackTimeSpans)
        {

            list.Add(new
            {
                text = pair.Value,
                value = pair.Key,
                link="",
                selected = (int)LookbackTimeSpan == pair.Key ? "selected" : ""
            });
        }

        return list;
    }

    /// <summary>
    /// Lists the subscription's locations through the Azure API and returns the display name whose
    /// Name matches. It falls back to the raw location name when there is no match or the call
    /// throws, and makes one Azure request per call.
    /// </summary>
    private async Task<string> GetLocationDisplayNameAsync(SubscriptionSettings subscriptionSettings, string locationName)
    {
        try
        {
            var url = $"subscriptions/{subscriptionSettings.GetAzureId}/locations?api-version=2021-01-01";

            var results = await _azureApiService.GetListAsync<LocationDto>(url,
                $"{subscriptionSettings.TenantId}_{subscriptionSettings.ClientId}_{subscriptionSettings.ClientSecret}");

            // The first location whose Name matches through EqualsTo is used.
            var location = results.FirstOrDefault(l => l.Name.EqualsTo(locationName));

            if (location != null)
            {
                return location.DisplayName;
            }
        }
        catch
        {
            // Ignored
        }

        return locationName;
    }

    /// <summary>
    /// Builds a library ApiCollection, a different type from ApiCollectionDto, with version "1.0.0"
    /// and the model as its only item. It then renders the template with the model and stores the
    /// rendered string as the only template data entry, always with status OK.
    /// </summary>
    private async Task<(Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection?, HttpStatusCode?)> GenerateTemplateApiCollectionAsync(string template, object model)
    {
        var result = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection
        {
            Collection = new Collection
            {
                Version = "1.0.0",
                Items = new List<Item>()
            }
        };

        result.Collection.Items.Add(new Item { Data = model });

        // Rendering exceptions are not caught here and reach the caller.
        var renderedView = await _viewRenderService.RenderToStringAsync(template, model);

        result.Collection.Template = new Template { data = new List<object> { renderedView } };

        return new ValueTuple<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection?, HttpStatusCode?>(result, HttpStatusCode.OK);
    }

}
