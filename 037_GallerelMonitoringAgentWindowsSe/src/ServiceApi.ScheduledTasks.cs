/*
 * Exposes PowerShell user actions and Windows scheduled task operations (enable, disable, run,
 * details and edit views, history, and clearing history) as API actions that return ApiCollection
 * results. Most entry points normalise their three names in place with StandardUrlEncoded, resolve
 * the group and server from the application name, call a helper, and turn any exception into an
 * error response through CreateSafeErrorResponse. Enable, Disable and Run also ask the matching
 * coordinator worker to refresh its scheduled task data. PowerShell_SaveDescription and
 * WindowsScheduledTask_Clear change a settings model and persist it with SaveSettingsAndRefresh.
 * WindowsScheduledTask_ViewHistory passes a per-task clear time from the group's configuration to
 * the history helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;

using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.WorkerItems;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;

using Newtonsoft.Json;

using Microsoft.Win32.TaskScheduler;

namespace Gallerel.MonitoringAgent.WindowsServer;

public partial class ServiceApi : MonitoringAgentServiceApiBase,
    IActionsWindowsServer,
    IActionsWindowsServices,
    IActionsWindowsScheduledTasks,
    IActionsEventLog,
    IActionsNetwork,
    IActionsPowerShell,
    IMonitorAgentService_Metrics_DynamicValues,
    IBaseContract,
    IMonitorAgentService,
    IMetrics,
    IDynamicValues,
    IActionsCpu,
    IActionsMemory,
    IActionsDisk,
    IActionsPing,
    IActionsCertificate,
    IActionsIis,
    IActionsDiagnostics
{
        /// <summary>
        /// Runs one user action of a configured PowerShell script: resourceName picks the script
        /// within the group, and data picks the action by its display name. It returns the script
        /// output as a single item.
        /// </summary>
        public ApiCollection PowerShell_ExecuteActionScript(string resourceName, string categoryName, string applicationName, string data)
            {
                // This call sits before the try block, so anything it throws is not turned into an
                // error response by the catch below.
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                try
                {
                    var ac = new Collection
                    {
                        Items = new List<Item>()
                    };

                    // Only the group part of the resolved pair is used. The search covers every
                    // enabled collection in that group, and the first matching script wins.
                    var (collection, script) = FindPowerShellScript(GetGroupAndServerFromApplicationName(applicationName).Item1, resourceName);

                    if (script != null)
                    {
                        // Validate authentication has a non-empty password
                        var collectionPassword = GetCollectionAuthenticationPassword(collection?.Authentication);
                        // A null authentication yields an empty string and a missing password
                        // yields null, so both fail here. The exception is caught below and its
                        // message reaches the caller through the general error response.
                        if (string.IsNullOrWhiteSpace(collectionPassword))
                        {
                            throw new InvalidOperationException("PowerShell script authentication requires a password. Please provide a valid password for the PowerShell script.");
                        }

                        // The action is looked up in the found script's own UserActions list.
                        // Disabled actions are skipped, so a disabled match is reported the same
                        // way as a missing one.
                        var action = script.UserActions.FirstOrDefault(ps =>
                            ps.Enabled && Strings.Compare(ps.DisplayName, data, true));

                        if (action == null)
                        {
                            return CreateSafeErrorResponse($"PowerShell user action '{data}' was not found or is disabled.", null, resourceName);
                        }

                        // Only the action's Script, DisplayName and Description are copied into a
                        // new PowerShellScript, which runs with the collection's authentication.
                        // GetAwaiter().GetResult() blocks this request thread until the script
                        // finishes or the 90_000 ms (90 second) timeout passes.
                        PowerShellUsage powerShellResult = PowerShellHelper.RunPowerShellAsync(new PowerShellScript
                        {
                            Script = action.Script,
                            DisplayName = action.DisplayName,
                            Description = action.Description
                        }, collection?.Authentication, useRemoteID: true, timeoutMs: 90_000).GetAwaiter().GetResult();

                        ac.Items.Add(new Item
                        {
                            Data = powerShellResult
                        });

                        return Response_Ok(ac);
                    }

                    // Reached when the group cannot be resolved or when no enabled script in an
                    // enabled collection matches resourceName.
                    return CreateSafeErrorResponse($"PowerShell script '{resourceName}' not found on server '{applicationName}'.", null, resourceName);
                }
                catch (Exception ex)
                {
                    return CreateSafeErrorResponse($"Cannot execute PowerShell script '{resourceName}' on server '{applicationName}'.", ex, resourceName);
                }
            }

        /// <summary>
        /// Updates only the Description of a configured PowerShell script, working on the caller's
        /// settingsModel rather than loading settings itself. There is no try block, so
        /// deserialisation or save errors reach the caller.
        /// </summary>
        internal ApiCollection PowerShell_SaveDescription(string resourceName, string categoryName, string applicationName,
            SettingsModel settingsModel, string data)
        {
            var messagingsettings = GetGroupAndServerFromApplicationNameFromModel(applicationName, settingsModel); ;

            PowerShellScript selectedPowerShell = null;

            // When no group resolves, selectedPowerShell stays null and the method falls through
            // to the error response.
            if (messagingsettings.Item1 != null)
            selectedPowerShell = FindPowerShellScript(messagingsettings.Item1, resourceName).Item2;

            // Every other field in the posted JSON is ignored; only Description is copied onto the
            // stored script.
            var newModel = JsonConvert.DeserializeObject<PowerShellScript>(data);

            if (selectedPowerShell != null)
            {
                // The script object lives inside settingsModel, so changing it here is what the
                // following save writes to disk.
                selectedPowerShell.Description = newModel.Description; 

                // Save Settings to disk
                SaveSettingsAndRefresh(settingsModel);

                return CreateExecuteResponse(new ExecutedActionMessage
                {
                    StatusOk = true
                });
            }

            // This response is also returned when the group exists but no enabled script matches
            // resourceName.
            return CreateSafeErrorResponse($"Application name '{applicationName}' does not match any configured applications.", null, resourceName);            
        }

        /// <summary>
        /// Returns an empty string for a missing authentication block. It returns null when
        /// Password or its Value is null. The caller treats both cases as blank.
        /// </summary>
        private static string GetCollectionAuthenticationPassword(PowerShellAuthentication authentication)
        {
            if (authentication == null)
            {
                return string.Empty;
            }

            return authentication.Password?.Value;
        }

        /// <summary>
        /// Walks the group's collections in list order, skipping null, disabled or empty ones. It
        /// returns the first enabled script whose display name matches, paired with its collection,
        /// or (null, null) when nothing matches.
        /// </summary>
        private static (PowerShellScriptCollection collection, PowerShellScript script) FindPowerShellScript(GroupConfiguration group, string resourceName)
        {
            if (group?.PowerShellScriptCollections == null)
            {
                return (null, null);
            }

            foreach (var collection in group.PowerShellScriptCollections.Where(c => c?.Enabled == true && c.PowerShells != null))
            {
                var script = collection.PowerShells.FirstOrDefault(ps =>
                    ps.Enabled && Strings.Compare(ps.DisplayName, resourceName, true));

                if (script != null)
                {
                    return (collection, script);
                }
            }

            return (null, null);
        }
        
        /// <summary>
        /// Enables the named task on the server resolved from applicationName and then triggers a
        /// refresh of that server's cached scheduled task state.
        /// </summary>
        public ApiCollection WindowsScheduledTask_Enable(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // The input must be URL Encoded to ensure the names are resolved correctly
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // The group is discarded; only the server is needed for the helper and for finding
                // its worker.
                var (_, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                // Enable the Windows Scheduled Task.
                WindowsScheduledTaskHelper.EnableTask(windowsServer, resourceName);

                var comparer = new NameAddressComparer();
                // Workers are matched to the server with NameAddressComparer, not by reference. If
                // no worker matches, the default element has a null Key, which the next check
                // treats as no match.
                var workerItem = _windowsServerCoordinator.WorkerItems.FirstOrDefault(w => comparer.Equals(w.Key, windowsServer));

                if (workerItem.Key != null)
                    workerItem.Value.ForceWindowsScheduledTaskUpdate();

                // Success is reported whether or not a worker was found to refresh; only an
                // exception from the helper produces an error.
                return CreateExecuteResponse(new ExecutedActionMessage
                {
                    StatusOk = true,
                    Message = $"The Windows Scheduled Task '{resourceName}' was successfully Enabled"
                });
            }
            catch (Exception ex)
            {
                return CreateSafeErrorResponse($"Enable scheduled task '{resourceName}'", ex, resourceName);
            }
        }

        /// <summary>
        /// Follows the same steps as WindowsScheduledTask_Enable, but disables the task instead.
        /// </summary>
        public ApiCollection WindowsScheduledTask_Disable(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // The input must be URL Encoded to ensure the names are resolved correctly
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                var (_, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                // Disable the Windows Scheduled Task.
                WindowsScheduledTaskHelper.DisableTask(windowsServer, resourceName);

                var comparer = new NameAddressComparer();
                var workerItem = _windowsServerCoordinator.WorkerItems.FirstOrDefault(w => comparer.Equals(w.Key, windowsServer));

                if (workerItem.Key != null)
                    workerItem.Value.ForceWindowsScheduledTaskUpdate();

                return CreateExecuteResponse(new ExecutedActionMessage
                {
                    StatusOk = true,
                    Message = $"The Windows Scheduled Task '{resourceName}' was successfully Disabled"
                });
            }
            catch (Exception ex)
            {
                return CreateSafeErrorResponse($"Disable scheduled task '{resourceName}'", ex, resourceName);
            }
        }

        /// <summary>
        /// Follows the same steps as WindowsScheduledTask_Enable, but starts one manual run.
        /// Success means the run was started, not that it finished.
        /// </summary>
        public ApiCollection WindowsScheduledTask_Run(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                // The input must be URL Encoded to ensure the names are resolved correctly
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                var (_, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                // Run the Windows Scheduled Task manually.
                WindowsScheduledTaskHelper.RunTask(windowsServer, resourceName);

                var comparer = new NameAddressComparer();
                var workerItem = _windowsServerCoordinator.WorkerItems.FirstOrDefault(w => comparer.Equals(w.Key, windowsServer));

                if (workerItem.Key != null)
                    workerItem.Value.ForceWindowsScheduledTaskUpdate();

                return CreateExecuteResponse(new ExecutedActionMessage
                {
                    StatusOk = true,
                    Message = $"A run for Windows Scheduled Task '{resourceName}' was successfully started"
                });
            }
            catch (Exception ex)
            {
                return CreateSafeErrorResponse($"Run scheduled task '{resourceName}'", ex, resourceName);
            }
        }
                
        /// <summary>
        /// Builds template data for the scheduled task details view, or for the threshold edit view
        /// when openEditTemplate is true. It combines the group's saved per-task thresholds with
        /// live task metadata read from the server.
        /// </summary>
        internal ApiCollection WindowsScheduledTask_EditDetails(string resourceName, string categoryName, string applicationName, bool openEditTemplate)
            {
                try
                {
                    StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                    var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                    var isNew = false;
                    // When the task has no saved specific configuration, a placeholder with an
                    // empty Name and the group's default time spans is shown instead. isNew marks
                    // it, so the template can present the YAML snippet as new.
                    var wstSpecific = group.WindowsScheduledTaskSpecifics?.FirstOrDefault(l => Strings.Compare(l.Name, resourceName, true));

                    if (wstSpecific is null)
                    {
                        wstSpecific = new WindowsScheduledTaskSpecific
                        {
                            Name = string.Empty,
                            ErrorTimeSpan = group.WindowsScheduledTaskOptions.ErrorTimeSpan,
                            WarningTimeSpan = group.WindowsScheduledTaskOptions.WarningTimeSpan,
                            ExpectedExitCodes = [],
                            AllowDisabled = false
                        };

                        isNew = true;
                    }

                    // A null result means the task details could not be read. The description is
                    // then fetched separately by host name, or by server name when HostName is
                    // null.
                    var resolvedTaskDetails = WindowsScheduledTaskHelper.TryGetScheduledTaskDetails(resourceName, windowsServer);
                    var scheduledTask = BuildScheduledTaskDetailsView(resolvedTaskDetails);
                    var scheduledTaskDescription = resolvedTaskDetails?.General?.Description;

                    if (resolvedTaskDetails is null)
                    {
                        scheduledTaskDescription = WindowsScheduledTaskHelper.GetDescriptionForScheduledTask(resourceName, windowsServer.HostName ?? windowsServer.Name);
                    }

                    var scheduledTaskNotFound = resolvedTaskDetails is null;

                    string scheduledTaskNotFoundMessage = null;

                    // The not-found warning is shown only for tasks that already have a saved
                    // configuration, since that configuration may point at a task removed from the
                    // server.
                    if (scheduledTaskNotFound && isNew is false)
                    {
                        scheduledTaskNotFoundMessage =
                            $"Scheduled task '{resourceName}' not found on server '{windowsServer.HostName ?? windowsServer.Name}'. This specific Scheduled Task configuration was not found in the task list for monitoring. It may have been removed from the system. If so, please remove it from the global remote configuration or from the Edit thresholds modal.";
                    }

                    // The DOM id is derived from resourceName so the template can address this
                    // task's details element.
                    var detailsDomId = CreateDetailsDomId(resourceName);

                    // Build metadata error message if details unavailable
                    var metadataError = scheduledTask is null
                        ? $"Detailed task metadata could not be retrieved. Verify remote connectivity and credentials, then try refreshing."
                        : null;

                    // allowDisabled is rendered as "checked" or "" so it can be placed directly
                    // into a checkbox. expectedExitCodesAsJson is the JSON array of codes, for
                    // example [0, 1] becomes "[0,1]", and a new placeholder gives "[]".
                    var templateData = new
                    {
                        groupName = group.Name,
                        groupDescription = group.Description,
                        groupHasMultipleServers = group.Servers.Count > 1,
                        resourceName,
                        resourceDescription = scheduledTaskDescription,
                        categoryName,
                        applicationServerName = windowsServer.Name,
                        applicationHostName = windowsServer.HostName ?? windowsServer.Name,
                        applicationServerDescription = windowsServer.Description,
                        applicationServerAddress = windowsServer.Address,
                        applicationServerAddressAndName = windowsServer.Address,
                        detailsDomId,
                        scheduledTask,
                        metadataError,
                        threshold = new
                        {
                            wstSpecific.Name,
                            allowDisabled = wstSpecific.AllowDisabled ? "checked" : "",
                            wstSpecific.ExpectedExitCodes,
                            wstSpecific.ErrorTimeSpan,
                            wstSpecific.WarningTimeSpan
                        },
                        expectedExitCodesAsJson = JsonConvert.SerializeObject(wstSpecific.ExpectedExitCodes),
                        // Flag to indicate whether this specific scheduled task configuration YAML snippet should be displayed as new or from existing settings
                        isNew,
                        scheduledTaskNotFound,
                        scheduledTaskNotFoundMessage
                    };

                    // Selects the template WindowsScheduledTask_Edit or
                    // WindowsScheduledTask_Details.
                    var method = openEditTemplate ? "Edit" : "Details";

                    return CreateThresholdEditResponse(templateData, $"WindowsScheduledTask_{method}");
                }
                catch (Exception ex)
                {
                    return CreateSafeErrorResponse($"Retrieve scheduled task details for '{resourceName}'", ex, resourceName);
                }
            }

        /// <summary>
        /// Returns one page of history events for the task, filtered by text, provider, event id,
        /// date range and level. History before the task's stored clear time and beyond the group's
        /// look-back limit is passed to the helper for exclusion.
        /// </summary>
        public ApiCollection WindowsScheduledTask_ViewHistory(string resourceName, string categoryName, string applicationName, int page, string filterLogText, string filterProviderName, string eventId, string dateTimeFrom, string dateTimeTo, string levelInformation, string levelWarning, string levelError, string levelCritical)
        {
            try
            {
                // The input must be URL Encoded to ensure the names are resolved correctly
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                var apiCollection = new Collection
                {
                    Items = new List<Item>()
                };

                // Page numbers below 1 are clamped, so 0 or -3 both request page 1.
                if (page <= 0)
                {
                    page = 1;
                }

                // Unlike the other actions, this one checks for a missing server before using it.
                if (windowsServer == null)
                    return CreateSafeErrorResponse($"Cannot find Windows Server configuration '{applicationName}' in the settings file.", null, resourceName);

                // A blank event id means no filter. A non-blank one must parse as an int: "4624"
                // passes and "abc" is rejected. The original string is still what gets passed on.
                if (!string.IsNullOrWhiteSpace(eventId) && !int.TryParse(eventId, out _))
                    return CreateSafeErrorResponse($"The Event ID: '{eventId}' is not a valid number.", null, resourceName);

                // A level that is missing or empty counts as selected. Otherwise only the exact
                // string "true" enables it, so "True" or "1" turn that level off.
                var info = string.IsNullOrEmpty(levelInformation) || levelInformation == "true";
                var warning = string.IsNullOrEmpty(levelWarning) || levelWarning == "true";
                var error = string.IsNullOrEmpty(levelError) || levelError == "true";
                var critical = string.IsNullOrEmpty(levelCritical) || levelCritical == "true";

                var filterOptions = new WindowsScheduledTaskHelper.WindowsScheduledTaskHistoryFilterOptions()
                {
                    LogText = filterLogText,
                    ProviderName = filterProviderName,
                    EventId = eventId,
                    DateTimeFrom = dateTimeFrom,
                    DateTimeTo = dateTimeTo,
                    LevelInformation = info,
                    LevelWarning = warning,
                    LevelError = error,
                    LevelCritical = critical
                };

                var wstSpecificConfig = group?.WindowsScheduledTaskSpecifics?.FirstOrDefault(l => Strings.Compare(l.Name, resourceName, true));
                // Without scheduled task options on the group, the look-back limit is
                // TimeSpan.Zero.
                var maxLookBackTime = group?.WindowsScheduledTaskOptions?.MaxLookBackTime ?? TimeSpan.Zero;
                var context = new WindowsScheduledTaskHelper.ScheduledTaskHistoryContext
                {
                    FilterOptions = filterOptions,
                    MaxLookBackTime = maxLookBackTime,
                    ClearDateTimeUtc = wstSpecificConfig?.ClearDateTime
                };

                // The page size is fixed at 25 events. The host name is preferred over the
                // configured server name when reading history.
                apiCollection.Items.Add(new Item
                {
                    Data = WindowsScheduledTaskHelper.ActionViewHistory(resourceName, windowsServer.HostName ?? windowsServer.Name, page, 25, categoryName, context)
                });

                // The shared scripts template is sent together with the history view template.
                apiCollection.Template = GetTemplates([
                    "_CommonScripts", "WindowsScheduledTask_ViewHistory"
                ]);

                // The response carries an ETag, unlike the action responses that use
                // CreateExecuteResponse.
                return Response_Ok_WithEtag(apiCollection);
            }
            catch (Exception ex)
            {
                return CreateSafeErrorResponse($"View history for scheduled task '{resourceName}'", ex, resourceName);
            }
        }

        /// <summary>
        /// Hides earlier history for one task by stamping the current UTC time on its specific
        /// configuration and saving the settings. A specific entry is created if none exists yet.
        /// </summary>
        public ApiCollection WindowsScheduledTask_Clear(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // A freshly loaded settings model is changed and saved here, so the clear time is
                // written through that model.
                var settingListModel = LoadSettings();

                var (group, windowsServer) = GetGroupAndServerFromApplicationNameFromModel(applicationName, settingListModel);

                if (group == null || windowsServer == null)
                {
                    return CreateSafeErrorResponse($"Cannot locate configuration for '{applicationName}'.", null, resourceName);
                }

                // Creating the list lets a group with no per-task configurations receive its first
                // entry below.
                if (group.WindowsScheduledTaskSpecifics == null)
                {
                    group.WindowsScheduledTaskSpecifics = new List<WindowsScheduledTaskSpecific>();
                }

                var specificConfiguration = group.WindowsScheduledTaskSpecifics.FirstOrDefault(s => Strings.Compare(s.Name, resourceName, true));

                if (specificConfiguration == null)
                {
                    // When the group has no scheduled task options, the new entry falls back to 24
                    // hours for the warning and 26 hours for the error.
                    var warningTimeSpan = group.WindowsScheduledTaskOptions?.WarningTimeSpan ?? TimeSpan.FromHours(24);
                    var errorTimeSpan = group.WindowsScheduledTaskOptions?.ErrorTimeSpan ?? TimeSpan.FromHours(26);

                    specificConfiguration = new WindowsScheduledTaskSpecific
                    {
                        Name = resourceName, 
                        WarningTimeSpan = warningTimeSpan, 
                        ErrorTimeSpan = errorTimeSpan, 
                        ExpectedExitCodes = [], 
                        AllowDisabled = false
                    };
                    
                    // The entry must be added to the group's list so the clear time survives the
                    // save, even for a task that had no thresholds configured.
                    group.WindowsScheduledTaskSpecifics.Add(specificConfiguration);
                }

                // Invert logic, clear everything by storing the current datetime. And then only show history AFTER the datetime.
                specificConfiguration.ClearDateTimeUtc = DateTime.UtcNow;

                // Persisting here is what makes the clear take effect; nothing is deleted from the
                // task's own event log.
                SaveSettingsAndRefresh(settingListModel);

                // DateTime.UtcNow is read again for the message, so the time shown can differ
                // slightly from the stored one. The "u" format prints it in universal sortable
                // form ending in Z.
                ExecutedActionMessage newModel = new()
                {
                    StatusOk = true,
                    Message = $"Windows Scheduled Task '{resourceName}' will ignore history before '{DateTime.UtcNow:u}'."
                };

                return CreateExecuteResponse(newModel);                    
            }
            catch (Exception ex)
            {
                return CreateSafeErrorResponse($"Cannot clear history for scheduled task '{resourceName}'", ex, resourceName);
            }
        }
}
