/*
 * Builds the settings view for one Logic App workflow. PrepareWorkflowForAnyAction first
 * normalizes the inputs and loads the subscription, resource group and workflow records. The
 * workflow is then matched by name to a per-workflow settings entry, or an entry is built from the
 * subscription-wide defaults. The result bundles a defaults flag, a display row, the thresholds,
 * the lookback intervals and identity fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.Gallerel;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;
using Gallerel.Agent.Controllers;

namespace Gallerel.Agent.AzureLogicApps.Controllers;

public partial class ActionsController : ActionsControllerGenerated
{
	// Read the settings of a configured workflow, falling back to the subscription's workflow defaults
	public async Task<object> WorkflowSettings(string resourceName, string applicationName)
	{
		// This category is passed through PrepareWorkflowForAnyAction, and the tuple
		// deconstruction may replace it along with resourceName and applicationName.
		var category = CategoryTypes.LOGICAPP.Name;

		(resourceName, category, applicationName) = PrepareWorkflowForAnyAction(resourceName, category, applicationName, out var subscriptionSettings, out var dbSubscription, out var dbResourceGroup, out var dbWorkflow);

		// This is returned as the first result element so the caller can tell whether subscription
		// defaults were shown.
		var usedDefaultSettings = false;

		// Check that workflow name from config file = name fetched from API
		var workflowSetting = subscriptionSettings?.Workflows.SpecificWorkflowSettings.FirstOrDefault(elm => String.Equals(StringHelper.RemoveWhiteSpaces(elm.Name!), StringHelper.RemoveWhiteSpaces(dbWorkflow.Name!), StringComparison.OrdinalIgnoreCase));

		// Names match after whitespace is removed and case is ignored, so an entry named "Order
		// Sync" matches a workflow named "ordersync"; with no match the lookup yields null.
		if (workflowSetting is null)
		{
			// The fallback copies the subscription-level thresholds, sets UseGlobalThresholds to
			// true with no clear time, and takes ShortName and WebSite from the request and the
			// stored workflow. The MaxInvocationCount fields are not assigned here and keep the
			// type's defaults.
			workflowSetting = new SpecificWorkflowSetting
			{
				LookbackTimeSpan = subscriptionSettings!.Workflows.LookbackTimeSpan,
				DurationWarning = subscriptionSettings.Workflows.DurationWarning,
				DurationError = subscriptionSettings.Workflows.DurationError,
				MaxExecutionCountError = subscriptionSettings.Workflows.MaxExecutionCountError,
				MaxExecutionCountWarning = subscriptionSettings.Workflows.MaxExecutionCountWarning,
				MinExecutionCountError = subscriptionSettings.Workflows.MinExecutionCountError,
				MinExecutionCountWarning = subscriptionSettings.Workflows.MinExecutionCountWarning,
				MinRetentionDaysWarning = subscriptionSettings.Workflows.MinRetentionDaysWarning,
				MinRetentionDaysError = subscriptionSettings.Workflows.MinRetentionDaysError,
				MaxRetentionDaysWarning = subscriptionSettings.Workflows.MaxRetentionDaysWarning,
				MaxRetentionDaysError = subscriptionSettings.Workflows.MaxRetentionDaysError,
				Description = subscriptionSettings.Workflows.Description,
				UseGlobalThresholds = true,
				ClearDateTimeUTC = null,
				ShortName = resourceName,
				WebSite = dbWorkflow.WebSiteName,
			};

			usedDefaultSettings = true;
		}

		// A workflow without a clear time shows an empty string; otherwise the time is formatted
		// with the configured culture.
		var clearTimeText = dbWorkflow.ClearTime.HasValue ? DateTimes.ToFormattedDateTime(dbWorkflow.ClearTime.Value, _settings.CultureInfo, false) : "";

		// UseGlobalThresholds becomes the text "checked" or an empty string. The lookback
		// intervals are derived from the setting's LookbackTimeSpan by GetLookBackIntervals.
		return new WorkflowSettingsResult<bool, WorkflowSettingsRow<string, string, string, string, string>, WorkflowThresholds, List<object>, WorkflowIdentity<string, string, string, string>>(
			usedDefaultSettings,
			new WorkflowSettingsRow<string, string, string, string, string>(resourceName, dbWorkflow.LinkToDetails, workflowSetting.Description, clearTimeText, workflowSetting.UseGlobalThresholds ? "checked" : ""),
			new WorkflowThresholds
			{
				MaxExecutionCountWarning = workflowSetting.MaxExecutionCountWarning,
				MaxExecutionCountError = workflowSetting.MaxExecutionCountError,
				MinExecutionCountWarning = workflowSetting.MinExecutionCountWarning,
				MinExecutionCountError = workflowSetting.MinExecutionCountError,
				DurationError = workflowSetting.DurationError,
				DurationWarning = workflowSetting.DurationWarning,
				MaxInvocationCountError = workflowSetting.MaxInvocationCountError,
				MaxInvocationCountWarning = workflowSetting.MaxInvocationCountWarning,
				MinRetentionDaysWarning = workflowSetting.MinRetentionDaysWarning,
				MinRetentionDaysError = workflowSetting.MinRetentionDaysError,
				MaxRetentionDaysWarning = workflowSetting.MaxRetentionDaysWarning,
				MaxRetentionDaysError = workflowSetting.MaxRetentionDaysError,
			},
			GetLookBackIntervals(workflowSetting.LookbackTimeSpan),
			new WorkflowIdentity<string, string, string, string>(dbSubscription.DisplayName, dbWorkflow.WebSiteName, dbResourceGroup.Name, workflowSetting.Description));
	}
}
