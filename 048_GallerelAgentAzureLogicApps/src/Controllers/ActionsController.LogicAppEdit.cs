/*
 * Builds the data for the edit screen of one Logic App workflow's monitoring settings. The
 * override first resolves the workflow, its subscription, resource group and stored subscription
 * settings through PrepareWorkflowForAnyAction. It then looks for a stored per-workflow setting.
 * If none exists, it builds one from the subscription-wide workflow defaults with global
 * thresholds switched on, and flags the result as new. That setting is then split into display
 * settings, a threshold block, look-back choices and connection details, all returned in one
 * anonymous object.
 */
using Microsoft.AspNetCore.Authorization;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Newtonsoft.Json;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Filters;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.Gallerel;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Agent.Controllers;

namespace Gallerel.Agent.AzureLogicApps.Controllers;

/// <summary>
/// Api Controller for all actions.
/// </summary>
/// <seealso cref="Controller"/>
/// <seealso cref="ActionsControllerGenerated"/>
[ApiController]
[Authorize]
[MaintenanceModeGate]
public partial class ActionsController : ActionsControllerGenerated
{
    /// <summary>
    /// Views the edit details for a specific Logic App.
    /// </summary>
    /// <param name="resourceName">The Logic App resource name.</param>
    /// <param name="applicationName">The Logic App application name to update.</param>
    /// <returns>View model containing the Logic App detail information.</returns>
    protected override async Task<object> GetLogicAppEditViewModelAsync(string resourceName, string applicationName)
    {
        // The Logic App category name is passed as a fixed value. The out values carry the stored
        // settings and database records that every later step reads.
        var (resourceName2, categoryType, applicationName2) =
            PrepareWorkflowForAnyAction(resourceName, CategoryTypes.LOGICAPP.Name, applicationName, out var subscriptionSettingsDb,
                out var dbSubscription, out var dbResourceGroup, out var dbWorkflow);

        // Later lookups and the ShortName use the names returned by the preparation step, not the
        // caller's raw arguments.
        resourceName = resourceName2;
        applicationName = applicationName2;
        
        // This flag becomes IsNew in the result. It is true only when no stored per-workflow
        // setting matched.
        var showDeleteButton = false;
        
        // The resource name is matched case-insensitively, so "orders" finds an entry stored as
        // "Orders". If several entries match, the first one wins.
        var specificWorkflowSetting = subscriptionSettingsDb?.Workflows.SpecificWorkflowSettings.FirstOrDefault(x =>
            x.ShortName.Equals(resourceName, StringComparison.OrdinalIgnoreCase));

        if (specificWorkflowSetting == null)
        {
            // Each field is copied from the subscription-wide workflow defaults.
            // UseGlobalThresholds is true and there is no clear time, so the screen starts from
            // the global values. The MaxInvocationCount thresholds are not set here.
            specificWorkflowSetting = new Models.Settings.Workflow.SpecificWorkflowSetting
            {
                LookbackTimeSpan = subscriptionSettingsDb!.Workflows.LookbackTimeSpan,
                DurationWarning = subscriptionSettingsDb.Workflows.DurationWarning,
                DurationError = subscriptionSettingsDb.Workflows.DurationError,
                MaxExecutionCountError = subscriptionSettingsDb.Workflows.MaxExecutionCountError,
                MaxExecutionCountWarning = subscriptionSettingsDb.Workflows.MaxExecutionCountWarning,
                MinExecutionCountError = subscriptionSettingsDb.Workflows.MinExecutionCountError,
                MinExecutionCountWarning = subscriptionSettingsDb.Workflows.MinExecutionCountWarning,
                MinRetentionDaysWarning = subscriptionSettingsDb.Workflows.MinRetentionDaysWarning,
                MinRetentionDaysError = subscriptionSettingsDb.Workflows.MinRetentionDaysError,
                MaxRetentionDaysWarning = subscriptionSettingsDb.Workflows.MaxRetentionDaysWarning,
                MaxRetentionDaysError = subscriptionSettingsDb.Workflows.MaxRetentionDaysError,
                Description = subscriptionSettingsDb.Workflows.Description,
                UseGlobalThresholds = true,
                ClearDateTimeUTC = null,
                ShortName = resourceName,
                WebSite = dbWorkflow.WebSiteName
            };

            // Reaching this point means the workflow had no stored setting of its own.
            showDeleteButton = true;
        }

        // The clear time comes from the workflow record, not from the setting. It becomes an empty
        // string when unset. The checkbox state is the literal "checked" or an empty string.
        var resourceConditions = new { Name = resourceName, LinkToAzure = dbWorkflow.LinkToDetails, specificWorkflowSetting.Description, ClearDateTimeUTC = dbWorkflow.ClearTime != null ? dbWorkflow.ClearTime.Value.ToFormattedDateTime(_settings.CultureInfo, false) : "" , UseGlobalThresholdsCheckedState = specificWorkflowSetting.UseGlobalThresholds ? "checked" : ""};
        // A fresh thresholds object is built from the chosen setting. It includes the
        // invocation-count limits, which the default branch leaves unset.
        var resourceCustomThresholds = new Models.Settings.Workflow.WorkflowThresholds
        {
            MaxExecutionCountWarning = specificWorkflowSetting.MaxExecutionCountWarning,
            MaxExecutionCountError = specificWorkflowSetting.MaxExecutionCountError,
            MinExecutionCountWarning = specificWorkflowSetting.MinExecutionCountWarning,
            MinExecutionCountError = specificWorkflowSetting.MinExecutionCountError,
            DurationError = specificWorkflowSetting.DurationError,
            DurationWarning = specificWorkflowSetting.DurationWarning,
            MaxInvocationCountError = specificWorkflowSetting.MaxInvocationCountError,
            MaxInvocationCountWarning = specificWorkflowSetting.MaxInvocationCountWarning,
            MinRetentionDaysWarning = specificWorkflowSetting.MinRetentionDaysWarning,
            MinRetentionDaysError = specificWorkflowSetting.MinRetentionDaysError,
            MaxRetentionDaysWarning = specificWorkflowSetting.MaxRetentionDaysWarning,
            MaxRetentionDaysError = specificWorkflowSetting.MaxRetentionDaysError,
        };

        // The workflow's own look-back span is passed in, so that the returned interval choices
        // can reflect the current value.
        var selectedLookbackMinutes = GetLookBackIntervals(specificWorkflowSetting.LookbackTimeSpan);

        // The subscription's display name, the workflow's site and the resource group name all
        // come from the records that the preparation step resolved.
        return new { IsNew = showDeleteButton, Settings = resourceConditions, Thresholds = resourceCustomThresholds, LookBackIntervals = selectedLookbackMinutes, Connection = new { SubscriptionName = dbSubscription.DisplayName, SiteName = dbWorkflow.WebSiteName, ResourceGroupName = dbResourceGroup.Name, specificWorkflowSetting.Description } };
    }
}
