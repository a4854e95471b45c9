/*
 * Applies one workflow's threshold edits to the shared in-memory settings and rewrites
 * Settings.json. The method first resolves the posted names and database records through
 * PrepareWorkflowForAnyAction. It then reads the JSON payload, finds or creates the workflow's
 * entry under the matching subscription, copies the values in, and saves the whole settings
 * object. Every failure is raised as an exception rather than returned. The reply's StatusOk is
 * therefore only ever true.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Agent.AzureLogicApps.Filters;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;
using Gallerel.Agent.Controllers;
using Gallerel.Contracts.Agent.Actions;

namespace Gallerel.Agent.AzureLogicApps.Controllers;
#nullable enable

#region snippet
/// <summary>
/// Endpoints to be called from Gallerel (or manually).
/// </summary>
public partial class ActionsController : ActionsControllerGenerated
{
    #region TriggerSynchDiscoveryAsync - Cache

    /// <summary>
    /// Save LogicApp thresholds.
    /// </summary>
    /// <param name="postRequest">The post request.</param>
                                                            /// <returns>The executed action message<see cref="Task{TResult}"/>.</returns>
                                                            private async Task<object> SaveLogicAppThresholdsAsync(ActionPostRequestDto postRequest)
                                                            {
                                                                // The names this call returns are written back onto
                                                                // the request. The workflow lookup, the ShortName
                                                                // and the error messages below then all use these
                                                                // resolved values rather than the raw posted ones.
                                                                // Its out values supply the subscription id,
                                                                // resource group name and website name used later.
                                                                var (resourceName, categoryName, applicationName) = PrepareWorkflowForAnyAction(postRequest.ResourceName, postRequest.CategoryName, postRequest.ApplicationName, out var subscriptionSettings, out var dbSubscription, out var dbResourceGroup, out var dbWorkflow);
                                                                postRequest.ResourceName = resourceName;
                                                                postRequest.CategoryName = categoryName;
                                                                postRequest.ApplicationName = applicationName;

                                                                // Data is the edit form's JSON. With default
                                                                // options, property names must match
                                                                // WorkflowThresholds in case. Malformed JSON throws
                                                                // JsonException, and a null Data string throws
                                                                // ArgumentNullException.
                                                                var functionThresholds = JsonSerializer.Deserialize<WorkflowThresholds>(postRequest.Data);

                                                                // This catches a payload that is the JSON literal
                                                                // null, which deserializes to a null object instead
                                                                // of throwing.
                                                                ArgumentNullException.ThrowIfNull(functionThresholds, $"Encountered error while trying to deserialize data for Logic App: {postRequest.ResourceName} from the Edit Modal. {nameof(functionThresholds)} is null");

                                                                // MinValue marks "no clear time given". It is turned
                                                                // into null when stored below.
                                                                var clearDateTimeUTC=DateTime.MinValue;

                                                                if (!string.IsNullOrWhiteSpace(functionThresholds.ClearDateTimeUTC))
                                                                {
                                                                    // Parsing uses DateTime.TryParse with the current
                                                                    // culture's formats. Any non-blank text it rejects
                                                                    // aborts the request before any setting is changed.
                                                                    if(!DateTime.TryParse(functionThresholds.ClearDateTimeUTC, out clearDateTimeUTC))
                                                                    {
                                                                        throw new Exception($"ClearDateTimeUTC is not a valid DateTime. ClearDateTimeUTC='{functionThresholds.ClearDateTimeUTC}'");
                                                                    }
                                                                }

                                                                // The subscription is matched on the id from the
                                                                // database record, not on anything posted. If
                                                                // several entries share an id, the first one wins.
                                                                var subscription = _settings.Subscriptions.FirstOrDefault(s => s.GetAzureId == dbSubscription.AzureId);

                                                                // Without a matching subscription entry there is
                                                                // nowhere to store the thresholds, so the request
                                                                // stops here.
                                                                ArgumentNullException.ThrowIfNull(subscription, $"Encountered error while trying to retrieve Subscription Settings for Logic App: {postRequest.ResourceName} from the database. {nameof(subscription)} is null");

                                                                // Workflow entries are matched by exact,
                                                                // case-sensitive equality of Name with the resolved
                                                                // resource name.
                                                                var workFlowSetting = subscription?.Workflows.SpecificWorkflowSettings.FirstOrDefault(f => f.ShortName == postRequest.ResourceName);

                                                                if (workFlowSetting == null)
                                                                {
                                                                    // When no entry matches, a fresh one is appended to
                                                                    // the shared settings list. It becomes part of what
                                                                    // is saved below.
                                                                    workFlowSetting = new SpecificWorkflowSetting();
                                                                    subscription?.Workflows.SpecificWorkflowSettings.Add(workFlowSetting);
                                                                }

                                                                // These fields are overwritten unconditionally. A
                                                                // value missing from the payload therefore replaces
                                                                // the stored one with the deserializer's default,
                                                                // unlike the retention days further down.
                                                                workFlowSetting.UseGlobalThresholds = functionThresholds.UseGlobalThresholds;
                                                                workFlowSetting.MaxExecutionCountError = functionThresholds.MaxExecutionCountError;
                                                                workFlowSetting.MaxExecutionCountWarning = functionThresholds.MaxExecutionCountWarning;
                                                                workFlowSetting.MaxInvocationCountError = functionThresholds.MaxInvocationCountError;
                                                                workFlowSetting.MaxInvocationCountWarning = functionThresholds.MaxInvocationCountWarning;
                                                                workFlowSetting.MinExecutionCountError = functionThresholds.MinExecutionCountError;
                                                                workFlowSetting.MinExecutionCountWarning = functionThresholds.MinExecutionCountWarning;
                                                                // The identifying fields come from the resolved name
                                                                // and the database records, so they are refreshed on
                                                                // every save.
                                                                workFlowSetting.ShortName = postRequest.ResourceName;
                                                                workFlowSetting.WebSite = dbWorkflow.WebSiteName;
                                                                workFlowSetting.ResourceGroupName = dbResourceGroup.Name;

                                                                workFlowSetting.DurationError = functionThresholds.DurationError;
                                                                workFlowSetting.DurationWarning = functionThresholds.DurationWarning;
                                                                // A blank or missing ClearDateTimeUTC leaves the
                                                                // MinValue sentinel, so the stored value becomes
                                                                // null. Any text that parses exactly to
                                                                // DateTime.MinValue is also stored as null.
                                                                workFlowSetting.ClearDateTimeUTC = clearDateTimeUTC == DateTime.MinValue? (DateTime?)null : clearDateTimeUTC;
                                                                workFlowSetting.Description = functionThresholds.Description;
                                                                // Enum.Parse is case-sensitive. A name that is not
                                                                // in LookBackTimeSpanEnum throws ArgumentException,
                                                                // and a null string throws ArgumentNullException.
                                                                // Either way, SaveAsync is not reached, so
                                                                // Settings.json is not rewritten by this call.
                                                                workFlowSetting.LookbackTimeSpan = Enum.Parse<LookBackTimeSpanEnum>(functionThresholds.LookbackTimeSpan);

                                                                // When POSTed from the UI edit form, retention day fields are nullable to
                                                                // allow "unchanged" semantics on the generic edit DTO.
                                                                if (functionThresholds.MinRetentionDaysWarning.HasValue)
                                                                {
                                                                    // Only supplied values overwrite. An omitted field
                                                                    // keeps the existing entry's number, or the type's
                                                                    // default for a newly created entry. Each of the
                                                                    // four fields is handled on its own, so sending only
                                                                    // MinRetentionDaysWarning leaves the other three
                                                                    // untouched.
                                                                    workFlowSetting.MinRetentionDaysWarning = functionThresholds.MinRetentionDaysWarning.Value;
                                                                }
                                                                if (functionThresholds.MinRetentionDaysError.HasValue)
                                                                {
                                                                    workFlowSetting.MinRetentionDaysError = functionThresholds.MinRetentionDaysError.Value;
                                                                }
                                                                if (functionThresholds.MaxRetentionDaysWarning.HasValue)
                                                                {
                                                                    workFlowSetting.MaxRetentionDaysWarning = functionThresholds.MaxRetentionDaysWarning.Value;
                                                                }
                                                                if (functionThresholds.MaxRetentionDaysError.HasValue)
                                                                {
                                                                    workFlowSetting.MaxRetentionDaysError = functionThresholds.MaxRetentionDaysError.Value;
                                                                }

                                                                // Save Settings.json file.
                                                                await _saveSettingsService.SaveAsync(_settings, Path.Combine(_webHostEnvironment.ContentRootPath, "Settings.json"));

                                                                #region snippet3
                                                                // This is reached only after SaveAsync completes. A
                                                                // save failure propagates as an exception instead of
                                                                // producing StatusOk false.
                                                                var result = new ExecutedActionMessage { StatusOk = true };
                                                                #endregion

                                                                return result;
                                                            }
                                                            #endregion TriggerSynchDiscoveryAsync - Cache
}
#endregion snippet
