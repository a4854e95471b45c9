/*
 * Builds the view models for four Logic App pages (run history, trigger history, failed runs and
 * failed triggers) and handles the POST that either inactivates a workflow or saves thresholds.
 * Each page getter resolves the subscription, resource group, workflow name and web site name with
 * CommonActionsWorkflows, then loads the workflow and resource group rows. It then fetches one
 * 25-item page of run rows, maps each row through CreateRunRow or CreateTriggerRow, builds a
 * PaginationViewModel and returns an anonymous object for the view. The two history getters throw
 * when a lookup returns null, while the two manage getters log the problem and return an object
 * with a single error property. Every getter rewrites the incoming page parameter to 1 when it is
 * zero or negative.
 */
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Agent.Controllers;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.Gallerel;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Templates.AdditionalParameters;
using Gallerel.Agent.AzureLogicApps.Filters;

using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Contracts.Agent.Actions;

namespace Gallerel.Agent.AzureLogicApps.Controllers;

public partial class ActionsController : ActionsControllerGenerated
{
	/// <summary>
	/// Action - ViewRunHistory
	/// </summary>
	/// <param name="resourceName">The Azure Resource Name</param>
	/// <param name="applicationName">The Azure ApplicationId</param>
	/// <param name="logicappviewrunhistory">Additional Parameters supported by this operation</param>
	protected override async Task<object> GetLogicAppViewRunHistoryViewModelAsync(string resourceName, string applicationName, LogicAppViewRunHistory logicappviewrunhistory)
    {
        // The category is fixed to the Logic App category, and the tuple takes back whatever
        // values CommonActionsWorkflows returns for the resource, category and application names.
        string categoryName = CategoryTypes.LOGICAPP.Name;

        (resourceName, categoryName, applicationName) = CommonActionsWorkflows(resourceName, categoryName, applicationName, out SubscriptionSettings subscriptionSettings, out string subscriptionName, out string resourceGroupName, out string name, out string webSiteName);

        //Default page = 1
        if (logicappviewrunhistory.page <= 0)
        {
            // The page is written back into the request object, so the query and the pagination
            // below both see 1 rather than 0 or a negative number.
            logicappviewrunhistory.page = 1;
        }

        // This value is never changed in this method and is passed to the view as
        // DateTime.MinValue.
        DateTime dateTimeSearch = DateTime.MinValue;

        // The workflow is looked up by subscription, resource group, workflow name and web site
        // name together, so all four values from CommonActionsWorkflows must match the stored row.
        DbWorkflow? dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);
        // A missing workflow throws ArgumentNullException here, before any resource group or run
        // query runs.
        ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");

        // The resource group is looked up by the subscription's Azure id rather than by the
        // subscription name used for the workflow.
        DbResourceGroup? dbResourceGroup = await _resourceGroupsDataAccess.SelectByNameAsync(subscriptionSettings.GetAzureId, resourceGroupName);
        ArgumentNullException.ThrowIfNull(dbResourceGroup, $"Resource Group '{resourceGroupName}' not found in DB");

        // When no start is given, the window begins three months before the current local time,
        // for example at 10:00 on 15 May when the request arrives at 10:00 on 15 August.
        DateTime filterDateTimeFrom = !string.IsNullOrEmpty(logicappviewrunhistory.dateTimeFrom)
            ? TryParseUtcDateTimeToSearch(logicappviewrunhistory.dateTimeFrom, isFrom: true)
            : DateTime.Now.AddMonths(-3);
        // When no end is given, the window ends one day after now minus 10 ticks, which is one
        // microsecond, so a request at 09:00 on day D searches up to just before 09:00 on day D+1.
        DateTime filterDateTimeTo = !string.IsNullOrEmpty(logicappviewrunhistory.dateTimeTo)
            ? TryParseUtcDateTimeToSearch(logicappviewrunhistory.dateTimeTo, isFrom: false)
            : DateTime.Now.AddDays(1).AddTicks(-10);
        // A null identifier becomes an empty string and surrounding spaces are removed, so "  abc
        // " searches for "abc".
        string filterIdentifier = logicappviewrunhistory.identifier?.Trim() ?? string.Empty;

        //Handle StatusCodeIds
        var listOfStatusCodes = new List<int>();
        // The empty list created above is replaced by whatever the parser returns for the raw
        // status code ids.
        listOfStatusCodes = TryParseStatusCodeIds(logicappviewrunhistory.statusCodeIds);

        (List<DbWorkflowRun> dbWorkflowRuns, int totalNumberOfItems) = await _workflowRunsDataAccess.SelectWorkflowRunsAsync(dbWorkflow.WorkflowId, 25, logicappviewrunhistory.page, listOfStatusCodes, true, filterDateTimeFrom, filterDateTimeTo, filterIdentifier);
        // This guard throws only if the data access returns a null list; an empty list passes and
        // renders an empty page.
        ArgumentNullException.ThrowIfNull(dbWorkflowRuns, $"Failed to find a Workflow Runs that matches the provided information. WorkflowId: {dbWorkflow.WorkflowId}");

        var runs = new List<object>();
        // The index i is the row's position in database order within this page, not its position
        // after the descending sort below.
        for (int i = 0; i < dbWorkflowRuns.Count; i++)
        {
            // The web site name is passed to each row so the row builder can use it.
            runs.Add(CreateRunRow(dbWorkflowRuns[i], i, webSiteName));
        }

        // The page size here must stay equal to the 25 passed to the query, or the page links will
        // not line up with the rows actually returned.
        var paginationViewModel = new PaginationViewModel(totalNumberOfItems, page: logicappviewrunhistory.page, numberOfItems: 25);
        paginationViewModel.GeneratePages();

        // The clear time stays null when the workflow has never been cleared; otherwise it is
        // converted to local time and formatted with the configured culture.
        string? localClearDateTime = null;
        if (dbWorkflow.ClearTime.HasValue)
        {
            localClearDateTime = Gallerel.Libraries.Common.Generic.DateTimes.ToFormattedDateTime(dbWorkflow.ClearTime.Value.ToLocalTime(), _settings.CultureInfo);
        }

        // The Enabled icon and text are the default, so any state for which the comparison with
        // "Disabled" fails, including an unexpected value, shows as enabled.
        string stateIcon = @"<i class=""far fa-fw fa-play-circle text-success""></i>";
        string stateTitleText = "This workflow is Enabled";
        if (Strings.Compare(dbWorkflow.State, "Disabled", true))
        {
            stateIcon = @"<i class=""far fa-fw fa-stop-circle text-danger""></i>";
            stateTitleText = "This workflow is Disabled";
        }

        // These property names are what the view reads, so renaming one silently breaks the page;
        // runs are re-sorted by startTime descending after the row indexes were assigned.
        return new
        {
            actionParameter = dbWorkflow.GetName(),
            actionParameterLinkURL = dbWorkflow.LinkToDetails,
            queryParamSubscription = subscriptionSettings.Name,
            queryParamSubscriptionLinkURL = $"https://portal.azure.com/#resource/subscriptions/{subscriptionSettings.GetAzureId}/",
            queryParamResourceGroupName = resourceGroupName,
            queryParamResourceGroupNameLinkURL = dbResourceGroup?.LinkToDetails,
            clearLogEnabled = subscriptionSettings.Log.Enabled,
            clearLogLogAgentValueId = subscriptionSettings.Log.LogAgentId,
            pagination = paginationViewModel,
            workflowRunsStatusOptions = WorkflowRunsStatus.GetWorkflowRunsStatus().OrderBy(run => run.Status),
            clearTime = localClearDateTime,
            queryParamEnabledIcon = stateIcon,
            queryParamEnabledTitleText = stateTitleText,
            runs = SortDesc(runs, "startTime"),
            dateTimeSearch,
            listOfStatusCodes,
            filterDateTimeFrom,
            filterDateTimeTo,
            filterIdentifier,
            websiteNameExist = !string.IsNullOrWhiteSpace(webSiteName),
            isStateless = Strings.Compare(dbWorkflow.Kind, "Stateless", true),
            workflowKind = dbWorkflow.Kind,
        };
    }

	/// <summary>
	/// Action - ViewTriggerHistory
	/// </summary>
	/// <param name="resourceName">The Azure Resource Name</param>
	/// <param name="applicationName">The Azure ApplicationId</param>
	/// <param name="logicappviewtriggerhistory">Additional Parameters supported by this operation</param>
	protected override async Task<object> GetLogicAppViewTriggerHistoryViewModelAsync(string resourceName, string applicationName, LogicAppViewTriggerHistory logicappviewtriggerhistory)
    {
        // This mirrors the run history getter, but it queries trigger records and offers the
        // trigger status options in the view.
        string categoryName = CategoryTypes.LOGICAPP.Name;

        (resourceName, categoryName, applicationName) = CommonActionsWorkflows(resourceName, categoryName, applicationName, out SubscriptionSettings subscriptionSettings, out string subscriptionName, out string resourceGroupName, out string name, out string webSiteName);

        //Default page = 1
        if (logicappviewtriggerhistory.page <= 0)
        {
            // The normalized page is written back so that the query and the pagination agree on
            // it.
            logicappviewtriggerhistory.page = 1;
        }

        // This is returned to the view unchanged as DateTime.MinValue.
        DateTime dateTimeSearch = DateTime.MinValue;

        // The same four-part workflow lookup as the run history page is used, and it must match
        // the stored row exactly.
        DbWorkflow? dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);
        // A missing workflow throws ArgumentNullException and stops the request.
        ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");

        // The resource group is resolved by the subscription Azure id together with the resource
        // group name.
        DbResourceGroup? dbResourceGroup = await _resourceGroupsDataAccess.SelectByNameAsync(subscriptionSettings.GetAzureId, resourceGroupName);
        ArgumentNullException.ThrowIfNull(dbResourceGroup, $"Resource Group '{resourceGroupName}' not found in DB");

        // With no start date, the search starts three months before the current local time.
        DateTime filterDateTimeFrom = !string.IsNullOrEmpty(logicappviewtriggerhistory.dateTimeFrom)
            ? TryParseUtcDateTimeToSearch(logicappviewtriggerhistory.dateTimeFrom, isFrom: true)
            : DateTime.Now.AddMonths(-3);
        // With no end date, the search ends one microsecond before this time tomorrow.
        DateTime filterDateTimeTo = !string.IsNullOrEmpty(logicappviewtriggerhistory.dateTimeTo)
            ? TryParseUtcDateTimeToSearch(logicappviewtriggerhistory.dateTimeTo, isFrom: false)
            : DateTime.Now.AddDays(1).AddTicks(-10);
        // A null identifier becomes empty, and a given one is trimmed before filtering.
        string filterIdentifier = logicappviewtriggerhistory.identifier?.Trim() ?? string.Empty;

        //Handle StatusCodeIds
        var listOfStatusCodes = new List<int>();
        // The parser's result replaces the empty list initialized above.
        listOfStatusCodes = TryParseStatusCodeIds(logicappviewtriggerhistory.statusCodeIds);

        (List<DbWorkflowRun> dbWorkflowTriggers, int totalNumberOfItems) = await _workflowRunsDataAccess.SelectWorkflowTriggersAsync(dbWorkflow.WorkflowId, 25, logicappviewtriggerhistory.page, listOfStatusCodes, false, filterDateTimeFrom, filterDateTimeTo, filterIdentifier);
        // Only a null result throws here; zero matching triggers produce an empty list and a page
        // without rows.
        ArgumentNullException.ThrowIfNull(dbWorkflowTriggers, $"Failed to find a Workflow Triggers that matches the provided information. WorkflowId: {dbWorkflow.WorkflowId}");

        var triggers = new List<object>();
        for (int i = 0; i < dbWorkflowTriggers.Count; i++)
        {
            // Trigger rows use CreateTriggerRow, and the index is the position within this page in
            // database order.
            triggers.Add(CreateTriggerRow(dbWorkflowTriggers[i], i, webSiteName));
        }

        // The page size of 25 must match the size passed to SelectWorkflowTriggersAsync.
        var paginationViewModel = new PaginationViewModel(totalNumberOfItems, page: logicappviewtriggerhistory.page, numberOfItems: 25);
        paginationViewModel.GeneratePages();

        string? localClearDateTime = null;
        if (dbWorkflow.ClearTime.HasValue)
        {
            // ClearTime is stored separately from the runs and is shown in local time using the
            // configured culture.
            localClearDateTime = Gallerel.Libraries.Common.Generic.DateTimes.ToFormattedDateTime(dbWorkflow.ClearTime.Value.ToLocalTime(), _settings.CultureInfo);
        }

        // The workflow shows as Enabled unless its state compares equal to "Disabled".
        string stateIcon = @"<i class=""far fa-fw fa-play-circle text-success""></i>";
        string stateTitleText = "This workflow is Enabled";
        if (Strings.Compare(dbWorkflow.State, "Disabled", true))
        {
            stateIcon = @"<i class=""far fa-fw fa-stop-circle text-danger""></i>";
            stateTitleText = "This workflow is Disabled";
        }

        // The property is named triggers rather than runs, and the status options come from
        // GetWorkflowTriggersStatus; the view depends on both differences.
        return new
        {
            actionParameter = dbWorkflow.GetName(),
            actionParameterLinkURL = dbWorkflow.LinkToDetails,
            queryParamSubscription = subscriptionSettings.Name,
            queryParamSubscriptionLinkURL = $"https://portal.azure.com/#resource/subscriptions/{subscriptionSettings.GetAzureId}/",
            queryParamResourceGroupName = resourceGroupName,
            queryParamResourceGroupNameLinkURL = dbResourceGroup?.LinkToDetails,
            clearLogEnabled = subscriptionSettings.Log.Enabled,
            clearLogLogAgentValueId = subscriptionSettings.Log.LogAgentId,
            pagination = paginationViewModel,
            workflowRunsStatusOptions = WorkflowRunsStatus.GetWorkflowTriggersStatus().OrderBy(run => run.Status),
            clearTime = localClearDateTime,
            queryParamEnabledIcon = stateIcon,
            queryParamEnabledTitleText = stateTitleText,
            triggers = SortDesc(triggers, "startTime"),
            dateTimeSearch,
            listOfStatusCodes,
            filterDateTimeFrom,
            filterDateTimeTo,
            filterIdentifier,
            websiteNameExist = !string.IsNullOrWhiteSpace(webSiteName),
            isStateless = Strings.Compare(dbWorkflow.Kind, "Stateless", true),
            workflowKind = dbWorkflow.Kind,
        };
    }

    /// <summary>
    /// Disables a workflow that is no longer present in Azure and will be removed on the next synchronization.
    /// </summary>
    private async Task<ActionResult<ApiCollectionDto>> InactivateWorkflowAsync(ActionPostRequestDto postRequest)
    {
        (postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName) = CommonActionsWorkflows(postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName, out SubscriptionSettings _, out string subscriptionName, out string resourceGroupName, out string name, out string webSiteName);

        // The workflow is found by the resolved names; only the name parts are used here, so the
        // subscription settings are discarded.
        DbWorkflow? dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);
        // A missing workflow throws before any status is checked or changed.
        ArgumentNullException.ThrowIfNull(dbWorkflow, $"Workflow '{name}' not found in DB");

        // Only allow inactivation if the workflow is marked as active in config only.
        if (dbWorkflow.InternalStatus != InternalStatus.ActiveInConfig)
        {
            // Anything other than exactly ActiveInConfig is rejected, including a status that
            // combines ActiveInConfig with other flags.
            throw new Exception("You cannot inactivate a Logic App that still exists in Azure. To properly remove the Logic App, please use the filter, or Exclude the Resource");
        }

        // Because the status was exactly ActiveInConfig, clearing that flag bit leaves no flags
        // set.
        dbWorkflow.InternalStatus &= ~InternalStatus.ActiveInConfig;
        // The cleared status is persisted immediately; no further check happens after the update.
        await _workflowsDataAccess.UpdateAsync(dbWorkflow);

        // The response is a collection with a single item that carries the outcome message.
        ApiCollectionDto apiCollections = new()
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto>
                {
                    new()
                    {
                        // An ErrorDto is used as the payload even on success, with its Title set
                        // to "Success".
                        Data = new ErrorDto
                        {
                            Title = "Success",
                            Message = $"The Logic App '{dbWorkflow.AzureName}' is now inactive and will be removed on the next synchronization"
                        }
                    },
                },
                Template = GetTemplates(new List<string>{"Execute"}),
                Href = new(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };

        // The result is an explicit 200 with the collection as its body.
        return StatusCode(200, apiCollections);
    }

    /// <summary>
    /// POST handler for the Logic App action that sends the "InactivateWorkflow" command to
    /// inactivation and every other command to the thresholds save.
    /// </summary>
    protected override async Task<object> SaveLogicAppAsync(ActionPostRequestDto postRequest)
    {
        // This is an exact, case-sensitive match. Every other command falls through to the
        // thresholds save.
        if (postRequest.ActionCommand == "InactivateWorkflow")
        {
            // The inactivation result is returned as the object, wrapping the ActionResult that
            // InactivateWorkflowAsync built.
            return await InactivateWorkflowAsync(postRequest);
        }

        // A null or unknown command also lands here, so the thresholds save must cope with those
        // inputs.
        return await SaveLogicAppThresholdsAsync(postRequest);
    }

    /// <summary>
    /// Builds the manage page for failed runs and reports failures as an error object instead of
    /// throwing.
    /// </summary>
    protected override async Task<object> GetFailedRunsManageViewModelAsync(string resourceName, string applicationName, FailedRunsManage failedrunsmanage)
    {
        // This page uses the failed runs category, which is passed on to CommonActionsWorkflows.
        string categoryName = CategoryTypes.LOGICAPPFAILEDRUNS.Name;

        if (failedrunsmanage.page <= 0)
        {
            // A page of zero or below is normalized before resolution, so even an error response
            // leaves the request at page 1.
            failedrunsmanage.page = 1;
        }

        // These variables are declared outside the try so that they are definitely assigned and
        // usable after the catch returns; the tuple CommonActionsWorkflows returns is not used
        // here.
        SubscriptionSettings subscriptionSettings;
        string subscriptionName;
        string resourceGroupName;
        string name;
        string webSiteName;
        try
        {
            CommonActionsWorkflows(resourceName, categoryName, applicationName, out subscriptionSettings, out subscriptionName, out resourceGroupName, out name, out webSiteName);
        }
        catch (Exception ex)
        {
            // Resolution failures are logged with the raw resource and application names, since
            // nothing resolved is available yet.
            _logger.LogError(ex, "Failed to resolve workflow for Manage Failed Runs. ResourceName: {resourceName}, ApplicationName: {applicationName}", resourceName, applicationName);

            // The exception message is shown to the user inside the error text.
            return new
            {
                error = new ErrorDto
                {
                    Title = "Error",
                    Message = $"Failed to resolve the workflow. Please verify that the subscription and resource group are correctly configured. Details: {ex.Message}"
                }
            };
        }

        // The lookup is the same as on the history pages, but a null result takes the logged error
        // path instead of throwing.
        DbWorkflow? dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);
        if (dbWorkflow is null)
        {
            // All four lookup keys are logged so a mismatch between the request and the stored row
            // can be traced.
            _logger.LogError(
                "Workflow not found in DB. SubscriptionName: {subscriptionName}, ResourceGroupName: {resourceGroupName}, Name: {name}, WebSiteName: {webSiteName}",
                subscriptionName, resourceGroupName, name, webSiteName);

            // This error object has only the error property, so the view must handle a model
            // without runs or pagination.
            return new
            {
                error = new ErrorDto
                {
                    Title = "Workflow Not Found",
                    Message = $"Workflow '{name}' was not found in the database. It may have been deleted or the agent has not yet synchronized."
                }
            };
        }

        // The resource group is checked before the runs query so that its LinkToDetails can be
        // read below without a null check.
        DbResourceGroup? dbResourceGroup = await _resourceGroupsDataAccess.SelectByNameAsync(subscriptionSettings.GetAzureId, resourceGroupName);
        if (dbResourceGroup is null)
        {
            _logger.LogError(
                "Resource Group not found in DB. AzureId: {azureId}, ResourceGroupName: {resourceGroupName}",
                subscriptionSettings.GetAzureId, resourceGroupName);

            // A missing resource group returns an error object and skips the runs query.
            return new
            {
                error = new ErrorDto
                {
                    Title = "Resource Group Not Found",
                    Message = $"Resource Group '{resourceGroupName}' was not found in the database."
                }
            };
        }

        // The list is created before the try so the mapping loop inside can fill it.
        var runs = new List<object>();

        // The query and the row mapping share this try, so a failure in either returns the
        // friendly error object instead of a partial page.
        try
        {
            (List<DbWorkflowRun> dbWorkflowRuns, int totalNumberOfItems) = await _workflowRunsDataAccess.SelectFailedWorkflowRunsAsync(dbWorkflow.WorkflowId, 25, failedrunsmanage.page, new List<int> { WorkflowRunsStatus.FAILED.StatusCode }, true);

            for (int i = 0; i < dbWorkflowRuns.Count; i++)
            {
                // A null web site name is passed as an empty string.
                runs.Add(CreateRunRow(dbWorkflowRuns[i], i, webSiteName ?? string.Empty));
            }

            // The total count from the database drives the page links, with the same 25 items per
            // page as the query.
            var paginationViewModel = new PaginationViewModel(totalNumberOfItems, page: failedrunsmanage.page, numberOfItems: 25);
            paginationViewModel.GeneratePages();

            // Unlike the history pages, the rows are returned in database order without a SortDesc
            // call, and there are no filter properties.
            return new
            {
                actionParameter = dbWorkflow.GetName(),
                actionParameterLinkURL = dbWorkflow.LinkToDetails,
                queryParamSubscription = subscriptionSettings.Name,
                queryParamSubscriptionLinkURL = $"https://portal.azure.com/#resource/subscriptions/{subscriptionSettings.GetAzureId}/",
                queryParamResourceGroupName = resourceGroupName,
                queryParamResourceGroupNameLinkURL = dbResourceGroup.LinkToDetails,
                clearLogEnabled = subscriptionSettings.Log.Enabled,
                clearLogLogAgentValueId = subscriptionSettings.Log.LogAgentId,
                pagination = paginationViewModel,
                runs,
                websiteNameExist = !string.IsNullOrWhiteSpace(webSiteName),
                workflowKind = dbWorkflow.Kind,
                isStateless = Strings.Compare(dbWorkflow.Kind ?? string.Empty, "Stateless", true),
            };
        }
        catch (Exception ex)
        {
            // The workflow name and id are logged so that a timeout can be tied to a specific
            // workflow.
            _logger.LogError(ex, "Failed to load failed runs for workflow {workflowName} (WorkflowId: {workflowId})",
                                dbWorkflow.GetName(),
                                dbWorkflow.WorkflowId);

            // Return friendly error response
            return new
            {
                error = new ErrorDto
                {
                    Title = "Error Loading Failed Runs",
                    Message = $"An error occurred while loading the failed runs for '{dbWorkflow.GetName()}'. This may be caused by a database timeout. Please try again. Details: {ex.Message}"
                }
            };
        }
    }

    /// <summary>
    /// Builds the manage page for failed triggers, with the same resolve, lookup and query steps as
    /// the failed runs page, but it queries trigger records.
    /// </summary>
    protected override async Task<object> GetFailedTriggersManageViewModelAsync(string resourceName, string applicationName, FailedTriggersManage failedtriggersmanage)
    {
        // This uses the failed triggers category for resolution.
        string categoryName = CategoryTypes.LOGICAPPFAILEDTRIGGERS.Name;

        if (failedtriggersmanage.page <= 0)
        {
            // The normalized page is written back into the request object.
            failedtriggersmanage.page = 1;
        }

        // These variables are declared before the try so that they stay assigned for the steps
        // after the catch.
        SubscriptionSettings subscriptionSettings;
        string subscriptionName;
        string resourceGroupName;
        string name;
        string webSiteName;
        try
        {
            // Any exception during resolution, such as a configuration problem, is caught below
            // and turned into an error object.
            CommonActionsWorkflows(resourceName, categoryName, applicationName, out subscriptionSettings, out subscriptionName, out resourceGroupName, out name, out webSiteName);
        }
        catch (Exception ex)
        {
            // This is logged with the unresolved request names because resolution did not finish.
            _logger.LogError(ex, "Failed to resolve workflow for Manage Failed Triggers. ResourceName: {resourceName}, ApplicationName: {applicationName}", resourceName, applicationName);

            return new
            {
                error = new ErrorDto
                {
                    Title = "Error",
                    Message = $"Failed to resolve the workflow. Please verify that the subscription and resource group are correctly configured. Details: {ex.Message}"
                }
            };
        }

        // A null workflow returns an error object instead of throwing.
        DbWorkflow? dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName);
        if (dbWorkflow is null)
        {
            // All four lookup keys are logged to diagnose a failed match.
            _logger.LogError(
                "Workflow not found in DB. SubscriptionName: {subscriptionName}, ResourceGroupName: {resourceGroupName}, Name: {name}, WebSiteName: {webSiteName}",
                subscriptionName, resourceGroupName, name, webSiteName);

            return new
            {
                error = new ErrorDto
                {
                    Title = "Workflow Not Found",
                    Message = $"Workflow '{name}' was not found in the database. It may have been deleted or the agent has not yet synchronized."
                }
            };
        }

        // The resource group must exist before its link is read in the result below.
        DbResourceGroup? dbResourceGroup = await _resourceGroupsDataAccess.SelectByNameAsync(subscriptionSettings.GetAzureId, resourceGroupName);
        if (dbResourceGroup is null)
        {
            _logger.LogError(
                "Resource Group not found in DB. AzureId: {azureId}, ResourceGroupName: {resourceGroupName}",
                subscriptionSettings.GetAzureId, resourceGroupName);

            return new
            {
                error = new ErrorDto
                {
                    Title = "Resource Group Not Found",
                    Message = $"Resource Group '{resourceGroupName}' was not found in the database."
                }
            };
        }

        // The list is created outside the try and filled by the loop inside it.
        var triggers = new List<object>();

        // Query and mapping errors alike are caught below and returned as a friendly error object.
        try
        {
            (List<DbWorkflowRun> dbWorkflowTriggers, int totalNumberOfTriggersItems) = await _workflowRunsDataAccess.SelectFailedWorkflowTriggersAsync(dbWorkflow.WorkflowId, 25, failedtriggersmanage.page, new List<int> { WorkflowRunsStatus.FAILED.StatusCode }, false);

            for (int i = 0; i < dbWorkflowTriggers.Count; i++)
            {
                // Unlike the failed runs page, webSiteName is passed here without a null fallback.
                triggers.Add(CreateTriggerRow(dbWorkflowTriggers[i], i, webSiteName));
            }

            // pagination based on total count returned by DB
            var paginationViewModel = new PaginationViewModel(totalNumberOfTriggersItems, page: failedtriggersmanage.page, numberOfItems: 25);
            // The pages are generated from the database total at 25 per page, matching the query
            // size.
            paginationViewModel.GeneratePages();

            // Rows are returned in database order under the triggers property, which the view
            // reads.
            return new
            {
                actionParameter = dbWorkflow.GetName(),
                actionParameterLinkURL = dbWorkflow.LinkToDetails,
                queryParamSubscription = subscriptionSettings.Name,
                queryParamSubscriptionLinkURL = $"https://portal.azure.com/#resource/subscriptions/{subscriptionSettings.GetAzureId}/",
                queryParamResourceGroupName = resourceGroupName,
                queryParamResourceGroupNameLinkURL = dbResourceGroup.LinkToDetails,
                clearLogEnabled = subscriptionSettings.Log.Enabled,
                clearLogLogAgentValueId = subscriptionSettings.Log.LogAgentId,
                pagination = paginationViewModel,
                triggers,
                websiteNameExist = !string.IsNullOrWhiteSpace(webSiteName),
                workflowKind = dbWorkflow.Kind,
                isStateless = Strings.Compare(dbWorkflow.Kind ?? string.Empty, "Stateless", true),
            };
        }
        catch (Exception ex)
        {
            // The failure is logged with the workflow identity before the error object is
            // returned.
            _logger.LogError(ex, "Failed to load failed triggers for workflow {workflowName} (WorkflowId: {workflowId})",
                                dbWorkflow.GetName(),
                                dbWorkflow.WorkflowId);

            // Return friendly error response
            return new
            {
                error = new ErrorDto
                {
                    Title = "Error Loading Failed Triggers",
                    Message = $"An error occurred while loading the failed triggers for '{dbWorkflow.GetName()}'. This may be caused by a database timeout. Please try again. Details: {ex.Message}"
                }
            };
        }
    }
}
