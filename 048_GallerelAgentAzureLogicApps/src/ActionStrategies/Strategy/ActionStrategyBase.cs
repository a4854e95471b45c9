/*
 * The base of the agent's action strategies (one per category, picked by ActionsStrategyFactory):
 * the settings unprotected for the request, the Azure client and the agent database's data access,
 * one virtual method per action route (a category without the action, or unknown, answers 404 "Wrong Category",
 * as the classic ServiceApi does; gotoazureportal and resubmitWorkflowRuns, which the classic
 * ServiceApi answers for any category, are answered here), and the helpers the strategies share:
 * resolving the posted names to the subscription's settings and database records, the error
 * responses, the embedded templates, saving Settings.json, a workflow's diagnostic settings and
 * one row of a run list.
 */
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text.Json;

using Gallerel.Agent.AzureLogicApps.DAL.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.AzureLogicApps.Services;
using Gallerel.Agent.Core;
using Gallerel.Agent.Core.Services;
using Gallerel.Contracts.Agent.ApiCollection;
using Gallerel.Libraries.Common.Generic;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.AzureLogicApps.ActionStrategies.Strategy;

/// <summary>
/// Each strategy instance serves one request and answers one action route, returning a response
/// body with its HTTP status. Workflow actions pass the posted names through
/// CommonActionsWorkflows, or through PrepareWorkflowForAnyAction when database rows are needed,
/// and resource group actions pass them through CommonActionsResourceGroup. These helpers return a
/// (response, status) pair. A non-null response means the action must stop and return it as it is,
/// and (null, null) means the out values are filled. Errors are built through Response_Error, and
/// all instances share one static cache of Azure diagnostic settings.
/// </summary>
public class ActionStrategyBase
{
    /// <summary>
    /// Holds plain (unprotected) values, such as the subscriptions' client secrets used for Azure
    /// calls; SaveSettingsFile protects a settings object again before it reaches disk.
    /// </summary>
    protected readonly SettingsModel _settings;
    protected readonly IViewRenderService _viewRenderService;
    /// <summary>
    /// Typed as the concrete AzureApiService rather than an interface, so the container must be
    /// able to resolve that class itself.
    /// </summary>
    protected readonly AzureApiService _azureApiService;
    protected readonly ISubscriptionsDataAccess _subscriptionsDataAccess;
    protected readonly IResourceGroupsDataAccess _resourceGroupsDataAccess;
    protected readonly IWorkflowsDataAccess _workflowsDataAccess;
    protected readonly IWorkflowRunsDataAccess _workflowRunsDataAccess;
    protected readonly IWebHostEnvironment _webHostEnvironment;
    protected readonly ISettingsProtectionService<SettingsModel> _settingsProtectionService;
    /// <summary>
    /// A non-generic ILogger; ActionsStrategyFactory hands the base an
    /// ILogger&lt;ActionStrategyBase&gt; when no category matches.
    /// </summary>
    protected readonly ILogger _logger;

    // Diagnostic settings and websites read from Azure stay 15 minutes (the classic agent's cache).
    private static readonly MemoryCache _cache = new(new MemoryCacheOptions());

    /// <summary>
    /// The options snapshot's value is unprotected once here, so every action and helper below
    /// reads decrypted settings without doing it again.
    /// </summary>
    public ActionStrategyBase(IOptionsSnapshot<SettingsModel> settings, IViewRenderService viewRenderService, AzureApiService azureApiService,
        ISubscriptionsDataAccess subscriptionsDataAccess, IResourceGroupsDataAccess resourceGroupsDataAccess, IWorkflowsDataAccess workflowsDataAccess,
        IWorkflowRunsDataAccess workflowRunsDataAccess, IWebHostEnvironment webHostEnvironment,
        ISettingsProtectionService<SettingsModel> settingsProtectionService, ILogger logger)
    {
        _settings = settingsProtectionService.Unprotect(settings.Value);
        _viewRenderService = viewRenderService;
        _azureApiService = azureApiService;
        _subscriptionsDataAccess = subscriptionsDataAccess;
        _resourceGroupsDataAccess = resourceGroupsDataAccess;
        _workflowsDataAccess = workflowsDataAccess;
        _workflowRunsDataAccess = workflowRunsDataAccess;
        _webHostEnvironment = webHostEnvironment;
        _settingsProtectionService = settingsProtectionService;
        _logger = logger;
    }

    /// <summary>
    /// Returns an already completed task holding a 404 response, so the virtual defaults below need
    /// no async machinery.
    /// </summary>
    private Task<(ApiCollectionDto?, HttpStatusCode)> WrongCategory(Uri uri) =>
        Task.FromResult(Response_NotFound("404", "Wrong Category", "The category used for this action has no implementation", uri));

    /// <summary>
    /// Every route below answers 404 "Wrong Category" unless a derived strategy overrides it for
    /// its category.
    /// </summary>
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Enable(string resourceName, string categoryName, string applicationName, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Disable(string resourceName, string categoryName, string applicationName, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Inactivate(string resourceName, string categoryName, string applicationName, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Edit(string resourceName, string categoryName, string applicationName, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Details(string resourceName, string categoryName, string applicationName, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Statistics(string resourceName, string categoryName, string applicationName, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> IgnoreEvaluation(string resourceName, string categoryName, string applicationName, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> ClearAllFailedWorkflowRuns(string resourceName, string categoryName, string applicationName, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> DiagnosticsSettings(string resourceName, string categoryName, string applicationName, Uri uri) => WrongCategory(uri);
    /// <summary>
    /// The base ignores the paging and filter arguments; they only matter to an override.
    /// </summary>
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> WorkflowRunsHistory(string resourceName, string categoryName, string applicationName, int page, string dateTimeFrom, string dateTimeTo, string statusCodeIds, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> ListFailedWorkflowRuns(string resourceName, string categoryName, string applicationName, int page, Uri uri) => WrongCategory(uri);
    /// <summary>
    /// The data arguments of these routes are posted payload text that an override interprets.
    /// </summary>
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> ClearWorkflowRuns(string resourceName, string categoryName, string applicationName, string data, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> DeleteDiagnosticsSettings(string resourceName, string categoryName, string applicationName, string data, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> Save(string resourceName, string categoryName, string applicationName, string data, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> CreateDiagnosticsSettings(string resourceName, string categoryName, string applicationName, string data, Uri uri) => WrongCategory(uri);
    public virtual Task<(ApiCollectionDto?, HttpStatusCode)> UpdateWorkflowRunDetails(string resourceName, string categoryName, string applicationName, string data, Uri uri) => WrongCategory(uri);

    /// <summary>
    /// The Azure portal's monitor view of one run (identifier, its Azure name) of the workflow the
    /// names give, as the classic ServiceApi answers it for any category: the run is read from
    /// Azure Resource Manager (a Standard workflow's through its website's host runtime).
    /// </summary>
    public virtual async Task<(ApiCollectionDto?, HttpStatusCode)> GoToAzurePortal(string resourceName, string categoryName, string applicationName, string identifier, Uri uri)
    {
        // Any exception from the lookups, the Azure call or the serialization ends in the logged
        // 500 below.
        try
        {
            // Decodes and normalises the names through ref, so from here resourceName is the
            // workflow's short name; a non-null Item1 is a finished error response.
            var error = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, uri, out var subscriptionSettings, out var subscriptionName, out var resourceGroupName, out var name, out var webSiteName);
            if (error.Item1 != null)
            {
                // Item2 is set on every path where Item1 is, because each error path returns a
                // Response_* pair with its status.
                return (error.Item1, error.Item2!.Value);
            }

            // webSiteName is null for a Consumption workflow, since CommonActionsWorkflows only
            // sets it from a third application part.
            var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName!);
            if (dbWorkflow == null)
            {
                // A workflow missing from the database answers 400 here, whereas
                // PrepareWorkflowForAnyAction answers 404 for the same case.
                return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription", uri);
            }

            // For example, application "Prod/rg1/site1" with resource "site1/orders" gives
            // webSiteName "site1" and name "orders", so the Standard URL under
            // Microsoft.Web/sites/site1 is used; without a website the Microsoft.Logic/workflows
            // URL is used.
            var runUrl = string.IsNullOrWhiteSpace(webSiteName)
                ? $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Logic/workflows/{name}/runs/{identifier}?api-version=2016-06-01"
                : $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{webSiteName}/hostruntime/runtime/webhooks/workflow/api/management/workflows/{name}/runs/{identifier}?api-version=2018-11-01";
            // The expand options are joined with '&' because both URLs already carry a
            // '?api-version' query; they make run.Properties include the actions, connection
            // parameters and workflow properties that the link embeds.
            var run = await _azureApiService.GetStandardWorkFlowRunDetailsAsyncByUrl(runUrl + "&$expand=properties/actions,properties/connectionParameters,workflow/properties", subscriptionSettings);

            // Each value is URL-encoded because the Azure ids contain slashes and the serialized
            // properties contain JSON punctuation, which would otherwise break the link's path
            // segments. AzureId and Location come from the database row, and Id and Properties
            // come from the run read from Azure.
            var link = "https://portal.azure.com/#view/Microsoft_Azure_EMA/WorkflowMonitorBlade/id/" + Flurl.Url.Encode(dbWorkflow.AzureId) + "/location/" + Flurl.Url.Encode(dbWorkflow.Location)
                + "/resourceId/" + Flurl.Url.Encode(run.Id) + "/runProperties~/" + Flurl.Url.Encode(JsonSerializer.Serialize(run.Properties)) + "/isReadOnly~/false";

            // The answer is a single item whose Data carries only the Link.
            return (new ApiCollectionDto { Collection = new CollectionDto { Items = [new ItemDto { Data = new { Link = link } }], Href = uri } }, HttpStatusCode.OK);
        }
        catch (Exception exception)
        {
            // The exception is logged here, but the caller only gets the fixed 500 message.
            _logger.LogError(exception, "Encountered error while trying to open - view Logic App run in Azure Portal");

            // A failing Azure read, such as an unknown run identifier, ends here as well.
            return Response_InternalServerError("500", "Error to open Logic App run", "Encountered error while trying to open - view Logic App run in Azure Portal", uri);
        }
    }

    /// <summary>
    /// Resubmits the runs data lists ([{"id": workflow run id}]) of the workflow the names give
    /// through their triggers, in one Azure Resource Manager batch, and marks the runs Azure took
    /// (200 or 202) as resubmitted, as the classic ServiceApi does for any category.
    /// </summary>
    public virtual async Task<(ApiCollectionDto?, HttpStatusCode)> Resubmit(string resourceName, string categoryName, string applicationName, string data, Uri uri)
    {
        // An exception anywhere, including the forbidden case thrown below, becomes a 500 that
        // carries the exception message.
        try
        {
            var error = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, uri, out var subscriptionSettings, out var subscriptionName, out var resourceGroupName, out var name, out var webSiteName);
            if (error.Item1 != null)
            {
                return (error.Item1, error.Item2!.Value);
            }

            var dbWorkflow = await _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName!);
            if (dbWorkflow == null)
            {
                return Response_BadRequest("1", "Input data incorrect", "There is a problem with matching the Logic App with the current Azure subscription", uri);
            }

            // The posted data is a JSON list of objects, each carrying one run's Guid in Id.
            var ids = JsonSerializer.Deserialize<List<GuidId>>(data);
            // Loads the database rows of those runs; their AzureName and TriggerName build the
            // resubmit requests.
            var dbWorkflowRuns = await _workflowRunsDataAccess.SelectByIdsAsync(ids?.Select(o => o.Id).ToList()!);
            // The rows pass through SetDefaultTriggerNameIfEmpty before their TriggerName is read
            // into the requests below.
            DbWorkflowRunExtensions.SetDefaultTriggerNameIfEmpty(dbWorkflowRuns);

            var runs = dbWorkflowRuns.Select(run => new ResubmitWorkflowRun(run.AzureName, run.TriggerName)).ToList();
            // A website name selects the Standard resubmit, which goes through the site; otherwise
            // the Consumption resubmit is used. Both get the same list of (run name, trigger)
            // pairs.
            var result = string.IsNullOrWhiteSpace(webSiteName)
                ? await _azureApiService.ResubmitConsumptionWorkflowRun(subscriptionSettings, resourceGroupName, name, runs)
                : await _azureApiService.ResubmitStandardWorkflowRun(subscriptionSettings, resourceGroupName, webSiteName, name, runs);

            // Collects the WorkflowRunId of each run that Azure accepted; only these are marked as
            // resubmitted.
            var resubmitted = new List<Guid>();
            if (result.Count > 0)
            {
                foreach (var item in result)
                {
                    // A 403 on any item throws at once. The update below is then never reached, so
                    // runs accepted earlier in the loop stay unmarked.
                    if (item.HttpStatusCode == (int)HttpStatusCode.Forbidden)
                    {
                        throw new Exception($"Forbidden: The Client '{subscriptionSettings.ClientId}' is not allowed to perform this Action. Please validate membership with the 'Logic App Contributor' role");
                    }

                    // Only 200 and 202 count as accepted; any other status leaves the run unmarked
                    // and lowers the success count.
                    if (item.HttpStatusCode is 200 or 202)
                    {
                        // Each result is matched back to its database row by Azure name; if no row
                        // matches, First throws and the request ends in the 500 of the catch.
                        resubmitted.Add(dbWorkflowRuns.First(run => run.AzureName.Compare(item.Name)).WorkflowRunId);
                    }
                }

                // One call marks all accepted runs. It is skipped when Azure returned no results.
                await _workflowRunsDataAccess.UpdateIsResubmittedAsync(resubmitted, true);
            }

            // Equal counts mean every returned result was accepted; an empty result also lands
            // here, since 0 equals 0.
            if (resubmitted.Count == result.Count)
            {
                return (new ApiCollectionDto { Collection = new CollectionDto { Items = [new ItemDto { Data = new ErrorDto { Title = "Success", Message = $"Successfully resubmitted all selected runs for Logic App '{resourceName}'" } }], Href = uri } }, HttpStatusCode.OK);
            }

            // For example, 3 accepted out of 5 results gives "Success rate: 3 of 5"; 0 accepted
            // gives the all-failed message.
            return resubmitted.Count == 0
                ? Response_InternalServerError("500", "Error", "There is a failure to resubmit the runs. All failed, no action was taken", uri)
                : Response_InternalServerError("500", "Error", $"There is a failure to resubmit one or more Runs. Success rate: {resubmitted.Count} of {result.Count}", uri);
        }
        catch (Exception e)
        {
            // The same text is logged and returned, so the caller sees the exception message.
            var error = $"Error occurred when trying to resubmit runs for Logic App '{resourceName}', Error: {e.Message}";
            _logger.LogError(e, error);

            return Response_InternalServerError("500", "Error", error, uri);
        }
    }

    /// <summary>The template embedded as Gallerel.Agent.AzureLogicApps.Templates.{name}.html.</summary>
    public static TemplateDto GetTemplate(string name)
    {
        // For name "Details" the resource looked up is
        // "Gallerel.Agent.AzureLogicApps.Templates.Details.html"; a missing resource throws
        // FileNotFoundException to the caller, because nothing here catches it.
        using var stream = typeof(ActionStrategyBase).Assembly.GetManifestResourceStream($"Gallerel.Agent.AzureLogicApps.Templates.{name}.html")
            ?? throw new FileNotFoundException($"The template '{name}' is not embedded in the agent");
        // The whole template is read into a single string, which becomes the only element of data.
        return new TemplateDto { data = [new StreamReader(stream).ReadToEnd()] };
    }

    /// <summary>The error, with each of the errors given as an item.</summary>
    private (ApiCollectionDto, HttpStatusCode) Response_Error(HttpStatusCode statusCode, string code, string title, string message, Uri uri, List<ErrorDto>? errors) =>
        (new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Error = new ErrorDto { Code = code, Title = title, Message = message },
                Items = [.. (errors ?? []).Select(error => new ItemDto { Data = error })],
                Href = uri,
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        }, statusCode);

    /// <summary>
    /// The three wrappers differ only in the status they pass. Response_Error sets Version from the
    /// file version of the assembly that holds the runtime strategy type, and turns each extra
    /// error into its own item.
    /// </summary>
    protected (ApiCollectionDto, HttpStatusCode) Response_BadRequest(string code, string title, string message, Uri uri, List<ErrorDto>? errors = null) => Response_Error(HttpStatusCode.BadRequest, code, title, message, uri, errors);

    protected (ApiCollectionDto, HttpStatusCode) Response_NotFound(string code, string title, string message, Uri uri, List<ErrorDto>? errors = null) => Response_Error(HttpStatusCode.NotFound, code, title, message, uri, errors);

    protected (ApiCollectionDto, HttpStatusCode) Response_InternalServerError(string code, string title, string message, Uri uri, List<ErrorDto>? errors = null) => Response_Error(HttpStatusCode.InternalServerError, code, title, message, uri, errors);

    /// <summary>URL-decodes the three names; a null name becomes empty.</summary>
    protected static void StandardUrlEncoded(ref string resourceName, ref string categoryName, ref string applicationName)
    {
        // A null name becomes empty before decoding, and WebUtility.UrlDecode turns "%2F" into "/"
        // and "+" into a space; for example, "Prod%2Frg1" becomes "Prod/rg1".
        resourceName = WebUtility.UrlDecode(resourceName ?? string.Empty);
        categoryName = WebUtility.UrlDecode(categoryName ?? string.Empty);
        applicationName = WebUtility.UrlDecode(applicationName ?? string.Empty);
    }

    /// <summary>
    /// The names are decoded first, so the checks see the decoded text. The first missing name is
    /// the only one reported; the category check uses IsNullOrEmpty, so a whitespace-only category
    /// passes while the other two may not.
    /// </summary>
    private (ApiCollectionDto?, HttpStatusCode?) ValidateArgs(ref string resourceName, ref string categoryName, ref string applicationName, Uri uri)
    {
        StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return Response_BadRequest("-1", "Argument for 'resourceName' is missing.", "The name of the resource must be provided.", uri);
        }

        if (string.IsNullOrEmpty(categoryName))
        {
            return Response_BadRequest("-1", "Argument for 'categoryName' is missing.", "The name of the category must be provided.", uri);
        }

        if (string.IsNullOrWhiteSpace(applicationName))
        {
            return Response_BadRequest("-1", "Argument for 'applicationName' is missing.", "The name of the application must be provided.", uri);
        }

        return (null, null);
    }

    /// <summary>
    /// A workflow's names as the source gives them: the application "subscription/resource group"
    /// or "subscription/resource group/website", the resource the workflow's Azure name ("website/flow"
    /// for a Standard workflow), with " - [Failed Runs]" for its failed runs. resourceName comes back
    /// as the workflow's short name. A response is returned when the names match no subscription.
    /// </summary>
    protected (ApiCollectionDto?, HttpStatusCode?) CommonActionsWorkflows(ref string resourceName, ref string categoryName, ref string applicationName, Uri uri,
        out SubscriptionSettings subscriptionSettings, out string subscriptionName, out string resourceGroupName, out string name, out string? webSiteName)
    {
        // The outs are nulled first because C# requires them to be assigned on every early return;
        // callers must check Item1 before reading them.
        subscriptionSettings = null!;
        subscriptionName = resourceGroupName = name = null!;
        webSiteName = null;

        var error = ValidateArgs(ref resourceName, ref categoryName, ref applicationName, uri);
        if (error.Item1 != null)
        {
            return error;
        }

        // "Prod/rg1" gives two parts, and "Prod/rg1/site1" gives three, the third being the
        // website; a bare "Prod" answers 400, and parts after the third are ignored.
        var parts = applicationName.Split('/');
        if (parts.Length < 2)
        {
            return Response_BadRequest("1", "Input data incorrect", $"The application '{applicationName}' is not '<Subscription>/<Resource Group>'", uri);
        }

        subscriptionName = parts[0];
        resourceGroupName = parts[1];
        webSiteName = parts.Length > 2 ? parts[2] : null;

        // Only the APPEND_FOR_LOGICAPPFAILEDRUNS suffix is removed, so the failed runs tile and
        // the workflow tile resolve to the same workflow.
        if (resourceName.EndsWith(AzureLogicAppResourceNames.APPEND_FOR_LOGICAPPFAILEDRUNS))
        {
            resourceName = resourceName[..^AzureLogicAppResourceNames.APPEND_FOR_LOGICAPPFAILEDRUNS.Length];
        }

        // The "website/" prefix is only removed when the application named a website and the
        // prefix matches with the same case; for example, "site1/orders" becomes "orders".
        if (webSiteName != null && resourceName.StartsWith(webSiteName + "/"))
        {
            resourceName = resourceName[(webSiteName.Length + 1)..];
        }

        name = resourceName;

        // The out parameter is copied into a local because C# does not allow an out parameter to
        // be captured by the lambda below.
        var sn = subscriptionName;
        // FirstOrDefault gives null when no configured subscription matches the name; the check
        // below turns that into a 400.
        subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.Name.Compare(sn, true))!;

        if (subscriptionSettings == null)
        {
            return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscription specified", uri);
        }

        return (null, null);
    }

    /// <summary>
    /// A resource group's names as the source gives them: the resource the group, the application
    /// its subscription.
    /// </summary>
    protected (ApiCollectionDto?, HttpStatusCode?) CommonActionsResourceGroup(ref string resourceName, ref string categoryName, ref string applicationName, Uri uri,
        out SubscriptionSettings subscriptionSettings, out string subscriptionName, out string resourceGroupName)
    {
        // Nulled for the same definite-assignment reason as in CommonActionsWorkflows.
        subscriptionSettings = null!;
        subscriptionName = resourceGroupName = null!;

        var error = ValidateArgs(ref resourceName, ref categoryName, ref applicationName, uri);
        if (error.Item1 != null)
        {
            return error;
        }

        // Here the whole application name is the subscription name and is not split on '/'; the
        // resource name is the resource group.
        var sn = subscriptionName = applicationName;
        resourceGroupName = resourceName;
        subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => s.Name.Compare(sn, true))!;

        if (subscriptionSettings == null)
        {
            return Response_BadRequest("1", "Input data incorrect", "The provided information does not match any of the Azure subscription specified", uri);
        }

        return (null, null);
    }

    /// <summary>
    /// CommonActionsWorkflows, then the workflow's subscription, resource group and workflow rows in
    /// the agent database; a response is returned when one is missing.
    /// </summary>
    protected (ApiCollectionDto?, HttpStatusCode?) PrepareWorkflowForAnyAction(ref string resourceName, ref string categoryName, ref string applicationName, Uri uri,
        out SubscriptionSettings subscriptionSettings, out DbSubscription dbSubscription, out DbResourceGroup dbResourceGroup, out DbWorkflow dbWorkflow)
    {
        // Every out is assigned before any early return; on an error only the outs set before the
        // failing step hold values.
        dbSubscription = null!;
        dbResourceGroup = null!;
        dbWorkflow = null!;

        var error = CommonActionsWorkflows(ref resourceName, ref categoryName, ref applicationName, uri, out subscriptionSettings,
            out var subscriptionName, out var resourceGroupName, out var name, out var webSiteName);
        if (error.Item1 != null)
        {
            return error;
        }

        // The lookups run synchronously because a method with ref and out parameters cannot be
        // async. The subscription row comes first, because the resource group lookup needs its
        // SubscriptionId.
        dbSubscription = _subscriptionsDataAccess.SelectByUniqueKeyAsync(subscriptionSettings.GetAzureId).GetAwaiter().GetResult();
        if (dbSubscription == null)
        {
            // The distinct titles DBSUB, DBRG and DBWF show which of the three lookups failed.
            return Response_NotFound("404", "Not Found (DBSUB)", $"The subscription '{subscriptionName}' is not in the agent database", uri);
        }

        dbResourceGroup = _resourceGroupsDataAccess.SelectByUniqueKeyAsync(dbSubscription.SubscriptionId, resourceGroupName).GetAwaiter().GetResult();
        if (dbResourceGroup == null)
        {
            return Response_NotFound("404", "Not Found (DBRG)", $"The resource group '{resourceGroupName}' is not in the agent database", uri);
        }

        // webSiteName is null for a Consumption workflow and is passed through as it is.
        dbWorkflow = _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName!).GetAwaiter().GetResult();
        if (dbWorkflow == null)
        {
            return Response_NotFound("404", "Not Found (DBWF)", $"The Logic App '{name}' is not in the agent database", uri);
        }

        return (null, null);
    }

    /// <summary>Writes the settings, protected, to the agent's Settings.json.</summary>
    protected Task SaveSettingsFile(SettingsModel settings) =>
        new SaveSettingsToFileServiceWithSerilog<SettingsModel>(_webHostEnvironment)
            .SaveAsync(_settingsProtectionService.Protect(settings), Path.Combine(_webHostEnvironment.ContentRootPath, "Settings.json"));

    /// <summary>
    /// The workflow's diagnostic settings in Azure (a Standard workflow's are its website's), each
    /// with its event hub and whether the agent's settings name that event hub and the workflow
    /// run-time log is on.
    /// </summary>
    protected async Task<List<Diagnostic>> GetDiagnosticsListAsync(SubscriptionSettings subscriptionSettings, DbResourceGroup dbResourceGroup, DbWorkflow dbWorkflow)
    {
        // Stays empty when Azure has no diagnostic settings for the resource.
        var diagnostics = new List<Diagnostic>();
        string cacheKey;
        string azureResourceId;

        // A workflow without a website is Consumption, and its own resource holds the diagnostic
        // settings; a Standard workflow's settings are read from its website.
        if (string.IsNullOrWhiteSpace(dbWorkflow.WebSiteName))
        {
            // The key holds the subscription id, the resource group id and the workflow name, plus
            // the site for Standard, so different workflows never share a cache entry.
            cacheKey = $"{subscriptionSettings.GetAzureId}_Subscriptions_GetDiagnosticSettingsByResourceId_{dbResourceGroup.ResourceGroupId}_Workflow_{dbWorkflow.GetName()}";
            azureResourceId = dbWorkflow.LinkToDetails.Replace("https://portal.azure.com/#resource", "");
        }
        else
        {
            cacheKey = $"{subscriptionSettings.GetAzureId}_Subscriptions_GetDiagnosticSettingsByResourceId_{dbResourceGroup.ResourceGroupId}_Site_{dbWorkflow.WebSiteName}_Workflow_{dbWorkflow.GetName()}";
            // All workflows of one site read the same site settings, but each caches them under
            // its own key.
            azureResourceId = $"subscriptions/{subscriptionSettings.GetAzureId}/resourceGroups/{dbResourceGroup.GetName()}/providers/Microsoft.Web/sites/{dbWorkflow.WebSiteName}";
        }

        // The cache is static, so a hit saves the Azure call for any request within the expiry.
        if (!_cache.TryGetValue(cacheKey, out List<Models.Dtos.AzureApi.DiagnosticSettingsResourceDto>? diagnosticSettings))
        {
            diagnosticSettings = await _azureApiService.GetDiagnosticSettingsByResourceIdFromAzure(subscriptionSettings, azureResourceId);

            // An empty answer is not kept, so diagnostic settings added in Azure show at once.
            if (diagnosticSettings?.Count > 0)
            {
                // The expiry is absolute: an entry is re-read 15 minutes after it was stored,
                // however often it is used.
                _cache.Set(cacheKey, diagnosticSettings, DateTimeOffset.Now.AddMinutes(15));
            }
        }

        // A null answer from Azure is treated as no settings.
        foreach (var diagnostic in diagnosticSettings ?? [])
        {
            var eventHubNamespaceName = string.Empty;
            // Without a rule id, or with one holding no '/', the namespace stays empty and the
            // name below becomes "/hub".
            if (!string.IsNullOrWhiteSpace(diagnostic.Properties.EventHubAuthorizationRuleId) && diagnostic.Properties.EventHubAuthorizationRuleId.Contains('/'))
            {
                // For
                // "/subscriptions/s/resourceGroups/g/providers/Microsoft.EventHub/namespaces/ns/authorizationRules/r"
                // the leading '/' makes index 8 the piece "ns".
                eventHubNamespaceName = diagnostic.Properties.EventHubAuthorizationRuleId.Split('/')[8];
            }

            // EventHubNameFound compares only the hub name with the subscription's configured
            // event hubs, not the namespace.
            var diag = new Diagnostic
            {
                EventHubName = eventHubNamespaceName + "/" + diagnostic.Properties.EventHubName,
                Name = diagnostic.Name,
                EventHubNameFound = subscriptionSettings.EventHubs.Any(eh => eh.EventHubName.Compare(diagnostic.Properties.EventHubName)),
            };

            // The first log in either category decides the flag; when there is none,
            // WorkflowRuntimeEnabled keeps its default.
            var workflowLog = diagnostic.Properties.Logs?.FirstOrDefault(d => d.Category == "WorkflowRuntime" || d.Category == "FunctionAppLogs");
            if (workflowLog != null)
            {
                diag.WorkflowRuntimeEnabled = workflowLog.Enabled;
            }

            diagnostics.Add(diag);
        }

        // The list keeps the order in which Azure returned the settings.
        return diagnostics;
    }

    /// <summary>
    /// One row of a run list (run history, failed runs); index is the row's place on its page and
    /// webSiteName the Standard workflow's website (none for a Consumption workflow).
    /// </summary>
    protected object CreateRunRow(DbWorkflowRun run, int index, string? webSiteName) => new
    {
        index,
        id = run.WorkflowRunId,
        runId = run.AzureName,
        status = run.Status,
        statusCode = (int)run.StatusCode,
        startTime = run.StartTime,
        startTimeFormatted = run.StartTime.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo),
        endTimeFormatted = run.EndTime?.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo),
        duration = run.Duration.HasValue ? $"{run.Duration.Value}".TryToReadableString() : string.Empty,
        clientTrackingId = run.ClientTrackingId,
        triggerName = run.TriggerName,
        errorCode = run.ErrorCode,
        errorMessage = run.ErrorMessage,
        isResubmitted = run.IsResubmitted,
        resubmittedCount = run.ResubmittedCount,
        isLogged = run.IsLogged,
        comment = run.Comment,
        isStandard = !string.IsNullOrWhiteSpace(webSiteName),
        linkToAzurePortal = $"https://portal.azure.com/#resource{run.AzureId}"
    };
}
