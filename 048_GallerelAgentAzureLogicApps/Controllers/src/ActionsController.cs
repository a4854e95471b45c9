/*
 * The main piece of the Controllers/ generation's ActionsController (its other pieces are in
 * ../src/Controllers): the services its actions use, and the helpers they share to find the
 * workflow an action names. An action names a workflow by its resource name (the workflow's Azure
 * name, as the source reports it, with " - [Failed Runs]" or " - [Failed Triggers]" for the failed
 * runs and triggers tiles) and its application name ("{subscription}/{resource group}" or
 * "{subscription}/{resource group}/{website}" for a Standard Logic App's workflow).
 */
using System.Globalization;

using Microsoft.Extensions.Options;

using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;
using Gallerel.Agent.Controllers;
using Gallerel.Agent.Core.Abstractions;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.AzureLogicApps.Controllers;

public partial class ActionsController : ActionsControllerGenerated
{
    private readonly SettingsModel _settings;
    private readonly ISaveSettingsService<SettingsModel> _saveSettingsService;
    private readonly IWebHostEnvironment _webHostEnvironment;
    private readonly ISubscriptionsDataAccess _subscriptionsDataAccess;
    private readonly IResourceGroupsDataAccess _resourceGroupsDataAccess;
    private readonly IWorkflowsDataAccess _workflowsDataAccess;
    private readonly IWorkflowRunsDataAccess _workflowRunsDataAccess;
    private readonly IAzureApiService _azureApiService;

    public ActionsController(ILogger<ActionsController> logger, IOptionsSnapshot<SettingsModel> settings,
        ISaveSettingsService<SettingsModel> saveSettingsService, IWebHostEnvironment webHostEnvironment,
        ISubscriptionsDataAccess subscriptionsDataAccess, IResourceGroupsDataAccess resourceGroupsDataAccess,
        IWorkflowsDataAccess workflowsDataAccess, IWorkflowRunsDataAccess workflowRunsDataAccess, IAzureApiService azureApiService)
        : base(logger)
    {
        // The settings options are unprotected when bound, so this is the plain settings object
        // that SaveLogicAppAsync edits and writes back.
        _settings = settings.Value;
        _saveSettingsService = saveSettingsService;
        _webHostEnvironment = webHostEnvironment;
        _subscriptionsDataAccess = subscriptionsDataAccess;
        _resourceGroupsDataAccess = resourceGroupsDataAccess;
        _workflowsDataAccess = workflowsDataAccess;
        _workflowRunsDataAccess = workflowRunsDataAccess;
        _azureApiService = azureApiService;
    }

    /// <summary>
    /// Splits the names an action was called with into the subscription settings, the subscription,
    /// resource group, workflow and website names; returns the resource, category and application
    /// names the action goes on with (the resource name without its failed runs or triggers
    /// suffix). Throws when the application name does not name a configured subscription and
    /// resource group.
    /// </summary>
    private (string resourceName, string categoryName, string applicationName) CommonActionsWorkflows(string resourceName, string categoryName, string applicationName,
        out SubscriptionSettings subscriptionSettings, out string subscriptionName, out string resourceGroupName, out string name, out string webSiteName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(resourceName);
        ArgumentException.ThrowIfNullOrWhiteSpace(applicationName);

        var parts = applicationName.Split('/');
        if (parts.Length < 2)
        {
            throw new Exception($"Application '{applicationName}' does not name a subscription and a resource group");
        }

        subscriptionSettings = _settings.Subscriptions.FirstOrDefault(s => string.Equals(s.Name, parts[0], StringComparison.OrdinalIgnoreCase))
            ?? throw new Exception($"Subscription '{parts[0]}' not found in the settings");
        subscriptionName = subscriptionSettings.Name;
        resourceGroupName = parts[1];
        webSiteName = parts.Length > 2 ? parts[2] : string.Empty;

        foreach (var suffix in new[] { " - [Failed Runs]", " - [Failed Triggers]" })
        {
            if (resourceName.EndsWith(suffix, StringComparison.Ordinal))
            {
                resourceName = resourceName[..^suffix.Length];
            }
        }

        // A Standard Logic App's workflow is reported as "{website}/{workflow}".
        name = !string.IsNullOrEmpty(webSiteName) && resourceName.StartsWith(webSiteName + "/", StringComparison.OrdinalIgnoreCase)
            ? resourceName[(webSiteName.Length + 1)..]
            : resourceName;

        return (resourceName, categoryName, applicationName);
    }

    /// <summary>
    /// CommonActionsWorkflows, then the workflow, its resource group and its subscription from the
    /// agent database; throws when one of them is not there.
    /// </summary>
    private (string resourceName, string categoryName, string applicationName) PrepareWorkflowForAnyAction(string resourceName, string categoryName, string applicationName,
        out SubscriptionSettings subscriptionSettings, out DbSubscription dbSubscription, out DbResourceGroup dbResourceGroup, out DbWorkflow dbWorkflow)
    {
        var names = CommonActionsWorkflows(resourceName, categoryName, applicationName, out subscriptionSettings, out var subscriptionName, out var resourceGroupName, out var name, out var webSiteName);

        dbWorkflow = _workflowsDataAccess.SelectByNameAsync(subscriptionName, resourceGroupName, name, webSiteName).GetAwaiter().GetResult()
            ?? throw new Exception($"Workflow '{name}' not found in DB");
        dbResourceGroup = _resourceGroupsDataAccess.SelectByNameAsync(subscriptionSettings.GetAzureId, resourceGroupName).GetAwaiter().GetResult()
            ?? throw new Exception($"Resource Group '{resourceGroupName}' not found in DB");
        dbSubscription = _subscriptionsDataAccess.SelectByUniqueKeyAsync(subscriptionSettings.GetAzureId).GetAwaiter().GetResult()
            ?? throw new Exception($"Subscription '{subscriptionName}' not found in DB");

        return names;
    }

    /// <summary>
    /// The look-back choices of the edit screen, the current one marked "selected".
    /// </summary>
    private static List<object> GetLookBackIntervals(Models.Settings.Workflow.LookBackTimeSpanEnum lookbackTimeSpan)
    {
        return LookBack.LookbackTimeSpans
            .Select(pair => (object)new { text = pair.Value, value = pair.Key, link = "", selected = (int)lookbackTimeSpan == pair.Key ? "selected" : "" })
            .ToList();
    }

    /// <summary>
    /// One row of the run history and failed runs screens.
    /// </summary>
    private object CreateRunRow(DbWorkflowRun run, int index, string webSiteName)
    {
        return new
        {
            index,
            id = run.WorkflowRunId,
            name = run.AzureName,
            status = run.Status,
            startTime = run.StartTime.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo),
            endTime = run.EndTime.HasValue ? run.EndTime.Value.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo) : "",
            duration = run.Duration,
            clientTrackingId = run.ClientTrackingId,
            triggerName = run.TriggerName,
            errorCode = run.ErrorCode,
            errorMessage = run.ErrorMessage,
            comment = run.Comment,
            isResubmitted = run.IsResubmitted,
            webSiteName,
        };
    }

    /// <summary>
    /// One row of the trigger history and failed triggers screens.
    /// </summary>
    private object CreateTriggerRow(DbWorkflowRun trigger, int index, string webSiteName)
    {
        return new
        {
            index,
            id = trigger.WorkflowRunId,
            name = trigger.TriggerName,
            status = trigger.TriggerStatusCode?.ToString() ?? trigger.Status,
            startTime = trigger.StartTime.ToLocalTime().ToFormattedDateTime(_settings.CultureInfo),
            isFired = trigger.IsFired,
            clientTrackingId = trigger.ClientTrackingId,
            errorCode = trigger.ErrorCode,
            errorMessage = trigger.ErrorMessage,
            comment = trigger.Comment,
            webSiteName,
        };
    }

    /// <summary>
    /// The rows ordered by the named property, largest first.
    /// </summary>
    private static List<object> SortDesc(List<object> input, string property)
    {
        return input.OrderByDescending(row => row.GetType().GetProperty(property)?.GetValue(row, null)).ToList();
    }

    /// <summary>
    /// A search bound given by the screen, in UTC; one that does not parse gives three months back
    /// for the start and now for the end.
    /// </summary>
    private DateTime TryParseUtcDateTimeToSearch(string dateTime, bool isFrom)
    {
        if (DateTime.TryParse(dateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
        {
            return parsed.ToUniversalTime();
        }

        _logger.LogError("Failed to parse the date time to search for: '{dateTime}'", dateTime);
        return isFrom ? DateTime.UtcNow.AddMonths(-3) : DateTime.UtcNow;
    }

    /// <summary>
    /// The comma-separated status codes of the screen's filter; empty when one of them is no number.
    /// </summary>
    private List<int> TryParseStatusCodeIds(string statusCodeIds)
    {
        if (string.IsNullOrEmpty(statusCodeIds))
        {
            return [];
        }

        try
        {
            return statusCodeIds.Split(',').Select(int.Parse).ToList();
        }
        catch (FormatException ex)
        {
            _logger.LogError(ex, "Failed to parse the status code ids '{statusCodeIds}'", statusCodeIds);
            return [];
        }
    }
}
