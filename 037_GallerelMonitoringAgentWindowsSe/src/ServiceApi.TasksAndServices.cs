using Flurl;

using LazyCache;

using log4net;

using Newtonsoft.Json;

using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.WorkerItems;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;

using Service = Gallerel.Libraries.Service.MonitoringAgentServiceApiBase;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase
    {
        public ApiCollection WindowsScheduledTask_Save(string resourceName, string categoryName,
            string applicationName, string data)
        {
            try
            {
                this.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // If data is the JSON literal null, obj is null and the loop below throws. If
                // ExpectedExitCodes is null, the loop also throws. Either way the catch turns it
                // into an error response.
                var obj = JsonConvert
                    .DeserializeObject<Models.Settings.WindowsScheduledTaskSpecific>(data);

                // Validate each ExitCode Value
                foreach (var exitCode in obj.ExpectedExitCodes)
                    Helpers.WindowsScheduledTaskHelper.ParseExitCode(exitCode.Value);

                return ModifyScheduledTaskSpecific(
                    resourceName,
                    applicationName,
                    group => SaveOrUpdateSpecific(group, resourceName, obj),
                    $"The Windows Scheduled Task '{resourceName}' was successfully saved");
            }
            catch (Exception ex)
            {
                return CreateSafeErrorResponse($"Save scheduled task configuration for '{resourceName}'", ex, resourceName);
            }
        }

        public ApiCollection WindowsScheduledTask_RemoveSpecific(string resourceName,
            string categoryName,
            string applicationName)
        {
            try
            {
                this.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                return ModifyScheduledTaskSpecific(
                    resourceName,
                    applicationName,
                    group => RemoveSpecific(group, resourceName),
                    $"Specific configuration for Windows Scheduled Task '{resourceName}' has been removed. The task will now use global settings.");
            }
            catch (Exception ex)
            {
                return CreateSafeErrorResponse($"Remove specific configuration for scheduled task '{resourceName}'", ex, resourceName);
            }
        }

        /// <summary>
        /// This is shared by save and remove. It loads the settings, applies modifyAction to the
        /// group that owns applicationName, and persists only when the action reports a change.
        /// Returning false gives an OK "No changes made" response and no save.
        /// </summary>
        private ApiCollection ModifyScheduledTaskSpecific(
            string resourceName,
            string applicationName,
            Func<GroupConfiguration, bool> modifyAction,
            string successMessage)
        {
            var settings = LoadSettings();
            // Only the group (Item1) is used. The server part of the tuple is ignored here.
            var group = this.GetGroupAndServerFromApplicationNameFromModel(applicationName, settings).Item1;

            if (group == null)
                return CreateSafeErrorResponse($"Cannot locate configuration for '{applicationName}'.", null, resourceName);

            if (!modifyAction(group))
                return this.CreateExecuteResponse(new ExecutedActionMessage
                {
                    StatusOk = true,
                    Message = $"No changes made for Windows Scheduled Task '{resourceName}'"
                });

            // Settings are saved only after modifyAction has mutated the group in place, because
            // the group belongs to the settings object loaded above.
            SaveSettingsAndRefresh(settings);

            return this.CreateExecuteResponse(new ExecutedActionMessage { StatusOk = true, Message = successMessage });
        }

        private static bool SaveOrUpdateSpecific(GroupConfiguration group, string resourceName,
            Models.Settings.WindowsScheduledTaskSpecific obj)
        {
            // The lookup here matches the name with Strings.Compare(..., true), like RemoveSpecific,
            // so a name that differs only by case updates the existing entry.
            var specific = group.WindowsScheduledTaskSpecifics.FirstOrDefault(l => Strings.Compare(l.Name, resourceName, true));

            if (specific == null)
            {
                specific = new Models.Settings.WindowsScheduledTaskSpecific
                {
                    Name = resourceName,
                    ErrorTimeSpan = obj.ErrorTimeSpan,
                    WarningTimeSpan = obj.WarningTimeSpan,
                    ExpectedExitCodes = obj.ExpectedExitCodes,
                    AllowDisabled = obj.AllowDisabled
                };
                group.WindowsScheduledTaskSpecifics.Add(specific);
            }
            else
            {
                specific.ErrorTimeSpan = obj.ErrorTimeSpan;
                specific.WarningTimeSpan = obj.WarningTimeSpan;
                specific.ExpectedExitCodes = obj.ExpectedExitCodes;
                specific.AllowDisabled = obj.AllowDisabled;
            }

            // ClearDateTimeUtc is copied on both the add path and the update path. That is why it
            // sits outside the if/else.
            specific.ClearDateTimeUtc = obj.ClearDateTimeUtc;
            // This always returns true, so every save writes the settings and refreshes them, even
            // when the values are unchanged.
            return true;
        }

        private static bool RemoveSpecific(GroupConfiguration group, string resourceName)
        {
            // A null list means nothing to remove, so the caller treats it as "no changes" and
            // does not save. SaveOrUpdateSpecific, by contrast, does not guard against a null
            // list.
            if (group.WindowsScheduledTaskSpecifics == null) return false;
            var specificToRemove = group.WindowsScheduledTaskSpecifics.FirstOrDefault(s =>
                Strings.Compare(s.Name, resourceName, true));

            if (specificToRemove == null) return false;

            group.WindowsScheduledTaskSpecifics.Remove(specificToRemove);
            return true;
        }

        /// <summary>
        /// This builds an anonymous object for the view. Each Has* flag mirrors whether its list
        /// has any entries, so the template can hide empty sections. A null details value yields
        /// null, not an empty view.
        /// </summary>
        private static object BuildScheduledTaskDetailsView(Helpers.WindowsScheduledTaskHelper.ScheduledTaskDetails details)
        {
            if (details == null) return null;

            var generalSections = BuildGeneralSections(details.General);
            var triggers = BuildTriggerView(details.Triggers);
            var actions = BuildActionView(details.Actions);
            var conditions = BuildKeyValueView(details.Conditions?.Items);
            var settingsView = BuildKeyValueView(details.Settings?.Items);

            return new
            {
                SectionGroups = generalSections,
                Timeline = triggers,
                Actions = actions,
                Conditions = conditions,
                Settings = settingsView,
                HasTimeline = triggers.Count > 0,
                HasActions = actions.Count > 0,
                HasConditions = conditions.Count > 0,
                HasSettings = settingsView.Count > 0
            };
        }

        private static List<object> BuildGeneralSections(Helpers.WindowsScheduledTaskHelper.ScheduledTaskGeneralInfo general)
        {
            var sections = new List<object>();
            if (general == null) return sections;

            // A section with no displayable pairs is omitted entirely, so the view never shows an
            // empty titled block.
            void AddSection(string title, (string Label, string Value)[] pairs)
            {
                var detailPairs = BuildDetailPairs(pairs);
                if (detailPairs.Count == 0) return;
                sections.Add(new { Title = title, Pairs = detailPairs });
            }

            AddSection("Task information", new[]
            {
                ("Name", general.Name),
                ("Path", general.Path),
                ("Description", general.Description),
                ("URI", general.Uri),
                ("Documentation", general.Documentation),
                ("Source", general.Source)
            });

            AddSection("Execution status", new[]
            {
                ("State", general.State),
                ("Enabled", general.Enabled),
                ("Hidden", general.Hidden),
                ("Last run time", general.LastRunTime),
                ("Last run result", general.LastTaskResultCode),
                ("Last result details", general.LastTaskResultDescription),
                ("Next run time", general.NextRunTime)
            });

            AddSection("Security options", new[]
            {
                ("Run as account", general.RunAsAccount),
                ("Logon type", general.LogonType),
                ("Run level", general.RunLevel),
                ("Run with highest privileges", general.RunWithHighestPrivileges)
            });

            AddSection("Registration", new[]
            {
                ("Author", general.Author),
                ("Registered on", general.RegistrationDate),
                ("Version", general.Version)
            });

            return sections;
        }

        private static List<object> BuildTriggerView(IEnumerable<Helpers.WindowsScheduledTaskHelper.ScheduledTaskTriggerInfo> triggers)
        {
            var result = new List<object>();
            if (triggers == null) return result;

            // Titles are numbered from 1, and null entries are skipped without consuming a number.
            // For example, [t, null, t] gives "Trigger 1" and "Trigger 2".
            int index = 1;

            foreach (var trigger in triggers)
            {
                if (trigger == null) continue;

                // Additional details arrive as one string joined with "•". Splitting it trims
                // every part and drops blank ones, so "a • • b" becomes ["a", "b"].
                var additional = SplitParts(trigger.AdditionalDetails, "•");

                result.Add(new
                {
                    Title = string.Format("Trigger {0}", index),
                    Type = trigger.Type,
                    Description = trigger.Details,
                    Status = trigger.Status,
                    StatusCss = trigger.IsEnabled ? "badge badge-success" : "badge badge-secondary",
                    StartBoundary = trigger.StartBoundary,
                    EndBoundary = trigger.EndBoundary,
                    Repetition = trigger.Repetition,
                    AdditionalDetails = additional,
                    HasStart = !string.IsNullOrWhiteSpace(trigger.StartBoundary),
                    HasEnd = !string.IsNullOrWhiteSpace(trigger.EndBoundary),
                    HasRepetition = !string.IsNullOrWhiteSpace(trigger.Repetition),
                    HasAdditionalDetails = additional.Count > 0
                });

                index++;
            }

            return result;
        }

        private static List<object> BuildActionView(IEnumerable<Helpers.WindowsScheduledTaskHelper.ScheduledTaskActionInfo> actions)
        {
            var result = new List<object>();
            if (actions == null) return result;

            int index = 1;

            foreach (var action in actions)
            {
                if (action == null) continue;

                // Extras are split on "|". The unsplit string is still passed as Raw.
                var extras = SplitParts(action.Extra, "|");

                result.Add(new
                {
                    Title = string.Format("Action {0}", index),
                    Type = action.Type,
                    Description = action.Details,
                    Path = action.Path,
                    Arguments = action.Arguments,
                    WorkingDirectory = action.WorkingDirectory,
                    HasPath = !string.IsNullOrWhiteSpace(action.Path),
                    HasArguments = !string.IsNullOrWhiteSpace(action.Arguments),
                    HasWorkingDirectory = !string.IsNullOrWhiteSpace(action.WorkingDirectory),
                    Extras = extras,
                    HasExtras = extras.Count > 0,
                    Raw = action.Extra
                });

                index++;
            }

            return result;
        }

        private static List<object> BuildKeyValueView(IEnumerable<Helpers.WindowsScheduledTaskHelper.ScheduledTaskKeyValue> items)
        {
            var result = new List<object>();
            if (items == null) return result;

            foreach (var item in items)
            {
                if (item == null) continue;
                // A blank value is shown as "Not specified". That makes value never blank, so the
                // check below never skips an item: an entry with no label is still emitted.
                var value = string.IsNullOrWhiteSpace(item.Value) ? "Not specified" : item.Value;
                var hint = string.IsNullOrWhiteSpace(item.Hint) ? string.Empty : item.Hint;

                if (string.IsNullOrWhiteSpace(item.Label) && string.IsNullOrWhiteSpace(value))
                    continue;

                result.Add(new
                {
                    Label = item.Label,
                    Value = value,
                    Hint = hint,
                    HasHint = !string.IsNullOrWhiteSpace(hint)
                });
            }

            return result;
        }

        private static List<string> SplitParts(string value, string separator)
        {
            var result = new List<string>();

            if (string.IsNullOrWhiteSpace(value))
                return result;

            // RemoveEmptyEntries drops only empty strings. Whitespace-only parts are removed after
            // trimming by the IsNullOrEmpty check.
            foreach (var part in value.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                var trimmed = part.Trim();

                if (!string.IsNullOrEmpty(trimmed))
                    result.Add(trimmed);
            }

            return result;
        }

        private static string CreateDetailsDomId(string resourceName)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
                return "scheduled-task-details";

            // Each run of characters other than a-z and 0-9 becomes one hyphen, and leading and
            // trailing hyphens are trimmed. For example, "\\My Task (v2)" becomes "my-task-v2". A
            // name made only of such characters falls back to the default id.
            var normalized = Regex.Replace(resourceName.ToLowerInvariant(), "[^a-z0-9]+", "-");
            normalized = normalized.Trim('-');

            return string.IsNullOrEmpty(normalized) ? "scheduled-task-details" : normalized;
        }

        #region WindowsService

        #region Actions
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
        /// <summary>
        /// Starts a Windows Service or IIS AppPool on a specific Server.
        /// </summary>
        /// <param name="resourceName">The name of the Windows Service (e.g., "MyWindowsService") or IIS AppPool.</param>
        /// <param name="categoryName">The category of the resource: "Windows Service" or "IIS - Application Pool".</param>
        /// <param name="applicationName">The name of the Server (e.g., "SERVER01") for Windows Services, or Monitor ID for IIS AppPools.</param>
        /// <returns>An API collection indicating the result of the start operation.</returns>
        /// <exception cref="FaultException{ApiCollection}">Thrown when service cannot be started or accessed.</exception>
        public ApiCollection Start(string resourceName, string categoryName, string applicationName)
        {
            // If categoryName is IIS-related, delegate to IIS handler
            if (!string.IsNullOrWhiteSpace(categoryName) &&
                IsCategoryType(categoryName, new[] { "IIS - Application Pool", "IIS - Web Site", "IIS - FTP Site" }))
            {
                // IIS categories bypass the Windows service path completely, including URL
                // decoding and the worker refresh. For these, "Restart" is sent as "Recycle".
                return ExecuteIISAction(resourceName, categoryName, applicationName, "Start");
            }

            return ExecuteWindowsServiceAction(resourceName, categoryName, applicationName, WindowsServicesHelper.ActionTryStart, "start");
        }

        /// <summary>
        /// Stops a Windows Service or IIS AppPool on a specific Server.
        /// </summary>
        /// <param name="resourceName">The name of the Windows Service (e.g., "MyWindowsService") or IIS AppPool.</param>
        /// <param name="categoryName">The category of the resource: "Windows Service" or "IIS - Application Pool".</param>
        /// <param name="applicationName">The name of the Server (e.g., "SERVER01") for Windows Services, or Monitor ID for IIS AppPools.</param>
        /// <returns>An API collection indicating the result of the stop operation.</returns>
        /// <exception cref="FaultException{ApiCollection}">Thrown when service cannot be stopped or accessed.</exception>
        public ApiCollection Stop(string resourceName, string categoryName, string applicationName)
        {
            // If categoryName is IIS-related, delegate to IIS handler
            if (!string.IsNullOrWhiteSpace(categoryName) &&
                IsCategoryType(categoryName, new[] { "IIS - Application Pool", "IIS - Web Site", "IIS - FTP Site" }))
            {
                return ExecuteIISAction(resourceName, categoryName, applicationName, "Stop");
            }

            return ExecuteWindowsServiceAction(resourceName, categoryName, applicationName, WindowsServicesHelper.ActionTryStop, "stop");
        }

        /// <summary>
        /// Restarts a Windows Service or IIS AppPool on a specific Server.
        /// </summary>
        /// <param name="resourceName">The name of the Windows Service (e.g., "MyWindowsService") or IIS AppPool.</param>
        /// <param name="categoryName">The category of the resource: "Windows Service" or "IIS - Application Pool".</param>
        /// <param name="applicationName">The name of the Server (e.g., "SERVER01") for Windows Services, or Monitor ID for IIS AppPools.</param>
        /// <returns>An API collection indicating the result of the restart operation.</returns>
        /// <exception cref="FaultException{ApiCollection}">Thrown when service cannot be restarted or accessed.</exception>
        public ApiCollection Restart(string resourceName, string categoryName, string applicationName)
        {
            // If categoryName is IIS-related, delegate to IIS handler
            if (!string.IsNullOrWhiteSpace(categoryName) &&
                IsCategoryType(categoryName, new[] { "IIS - Application Pool", "IIS - Web Site", "IIS - FTP Site" }))
            {
                return ExecuteIISAction(resourceName, categoryName, applicationName, "Recycle");
            }

            return ExecuteWindowsServiceAction(resourceName, categoryName, applicationName, WindowsServicesHelper.ActionTryRestart, "restart");
        }

        private delegate bool WindowsServiceAction(string resourceName, WindowsServerEntry windowsServer, out Item item);

        /// <summary>
        /// Executes a Windows Service action (start, stop, or restart) on a specific server.
        /// </summary>
        /// <param name="resourceName">The name of the Windows Service.</param>
        /// <param name="categoryName">The category of the resource: "Windows Service" or "IIS - Application Pool".</param>
        /// <param name="applicationName">The name of the Server for Windows Services.</param>
        /// <param name="actionFunc">The function to execute (ActionTryStart, ActionTryStop, or ActionTryRestart).</param>
        /// <param name="actionName">The name of the action for logging and template detection.</param>
        /// <returns>An API collection indicating the result of the operation.</returns>
        private ApiCollection ExecuteWindowsServiceAction(string resourceName, string categoryName, string applicationName,
            WindowsServiceAction actionFunc, string actionName)
        {
            try
            {
                this.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                var collection = new Collection()
                {
                    Items = new List<Item>()
                };

                // Two separate checks give distinct messages: one for an unknown group and one for
                // a server missing from a known group.
                var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                if (group == null)
                {
                    return CreateSafeErrorResponse($"Cannot {actionName} service '{resourceName}' on server '{applicationName}'. Server group not found in configuration.", null, resourceName);
                }

                if (windowsServer == null)
                {
                    return CreateSafeErrorResponse($"Cannot {actionName} service '{resourceName}'. Server '{applicationName}' not found in configuration.", null, resourceName);
                }

                // The action runs once; on failure its own item carries the reason.
                if (actionFunc(resourceName, windowsServer, out var item))
                {
                    collection.Items.Add(item);
                    collection.Template = GetTemplate("Execute");
                }
                else
                {
                    collection.Items.Add(item);
                    collection.Template = GetTemplate("Exception");
                }

                // Refresh worker item
                var nameAddressComparer = new NameAddressComparer();
                // WorkerItems is enumerated as key/value pairs, so FirstOrDefault returns a
                // default pair instead of null when no match is found; checking Key for null is
                // how the no-match case is detected. Matching uses NameAddressComparer rather than
                // reference equality, so the entry found in configuration can differ from the
                // worker key as an instance.
                var worker = this._windowsServerCoordinator.WorkerItems.FirstOrDefault(w => nameAddressComparer.Equals(w.Key, windowsServer));
                if (worker.Key != null)
                    worker.Value.ForceWindowsServiceUpdate();

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                return CreateSafeErrorResponse($"Cannot {actionName} Windows Service '{resourceName}' on Server: '{applicationName}'.", ex, resourceName);
            }
        }

        /// <summary>
        /// Changes the startup type of a Windows Service on a specific Server.
        /// </summary>
        /// <param name="resourceName">The name of the Windows Service.</param>
        /// <param name="categoryName">The category of the resource (should be "Windows Service").</param>
        /// <param name="applicationName">The name of the Server.</param>
        /// <param name="startupType">The new startup type.</param>
        /// <returns>An API collection indicating the result of the startup type change operation.</returns>
        /// <exception cref="FaultException{ApiCollection}">Thrown when startup type cannot be changed or service/server is not found.</exception>
        public ApiCollection WindowsService_UpdateStartupType(string resourceName,
            string categoryName,
            string applicationName, int startupType)
        {
            try
            {
                this.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // group is not used in this method, and windowsServer is passed to the helper
                // without a null check, unlike ExecuteWindowsServiceAction.
                var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                var collection = new Collection()
                {
                    Items = new List<Item>()
                };

                Item info;
                var success = WindowsServicesHelper.ActionTryChangeStartupType(resourceName, windowsServer, startupType, out info);

                if (success)
                {
                    // Refresh the worker item
                    var nameAddressComparer = new NameAddressComparer();
                    var worker = this._windowsServerCoordinator.WorkerItems.FirstOrDefault(w => nameAddressComparer.Equals(w.Key, windowsServer));
                    if (worker.Key != null)
                        worker.Value.ForceWindowsServiceUpdate();

                    collection.Items.Add(info);
                    collection.Template = GetTemplate("Execute");

                    // Brief delay before responding
                    Task.Delay(1000).ConfigureAwait(false).GetAwaiter().GetResult();

                    return Response_Ok(collection);
                }
                else
                {
                    // Refresh the worker item even on failure
                    var nameAddressComparer = new NameAddressComparer();
                    var worker = this._windowsServerCoordinator.WorkerItems.FirstOrDefault(w => nameAddressComparer.Equals(w.Key, windowsServer));
                    if (worker.Key != null)
                        worker.Value.ForceWindowsServiceUpdate();
                }

                // Reached only on failure, because the success branch returns early. info from the
                // failed helper call fills the Exception template.
                collection.Items.Add(info);
                collection.Template = GetTemplate("Exception");

                return Response_Ok(collection);
            }
            catch (Exception ex)
            {
                return CreateSafeErrorResponse($"Cannot change startup type for Windows Service '{resourceName}' from Server: '{applicationName}'.", ex, resourceName);
            }
        }

        /// <summary>
        /// Retrieves detailed configuration information for a Windows Service on a specific Server.
        /// </summary>
        /// <param name="resourceName">The name of the Windows Service.</param>
        /// <param name="categoryName">The category of the resource (should be "Windows Service").</param>
        /// <param name="applicationName">The name of the Server.</param>
        /// <returns>An API collection containing the service configuration details in read-only mode.</returns>
        /// <exception cref="FaultException{ApiCollection}">Thrown when service details cannot be retrieved or service/server is not found.</exception>
        public ApiCollection WindowsService_Details(string resourceName,
            string categoryName,
            string applicationName)
        {
            // This is the read-only entry point: editAllowed is false, and the response is
            // labelled with this method's name.
            return WindowsService_EditDetails(resourceName, categoryName, applicationName, false);
        }

        #endregion

        #endregion

        #region ScheduledTask

        internal ApiCollection WindowsService_EditDetails(string resourceName,
            string categoryName,
            string applicationName, bool editAllowed)
        {
            try
            {
                this.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                var (group, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);

                var serviceInfo = WindowsServicesHelper.ActionEditServiceDetails(resourceName, group, windowsServer, editAllowed);

                // This assumes the helper returns at least one entry. An empty result throws an
                // index exception, which the catch reports as an error.
                return CreateThresholdEditResponse(serviceInfo[0].Data, nameof(WindowsService_Details));
            }
            catch (Exception ex)
            {
                return CreateSafeErrorResponse($"Cannot retrieve details for Windows Service '{resourceName}' from Server: '{applicationName}'", ex, resourceName);
            }
        }

        /// <summary>
        /// Matching is ordinal and case-sensitive, and the first group listing the server wins.
        /// Null groups and groups without a server list are skipped. Null is returned when no group
        /// matches.
        /// </summary>
        private static GroupConfiguration FindGroupByServerName(IEnumerable<GroupConfiguration> groups, string serverName)
        {
            foreach (var group in groups)
            {
                if (group?.Servers == null)
                    continue;

                for (int i = 0; i < group.Servers.Count; i++)
                {
                    if (string.Equals(group.Servers[i].Name, serverName, StringComparison.Ordinal))
                        return group;
                }
            }

            return null;
        }

        #endregion
    }
}
