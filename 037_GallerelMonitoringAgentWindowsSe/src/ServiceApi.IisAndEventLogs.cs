/*
 * Serves the agent's IIS, event log and diagnostics endpoints, each turning URL-decoded route
 * values into an ApiCollection response. IIS start, stop and recycle requests go through
 * ExecuteIISAction, which finds the configured Windows Server from the application name, sends the
 * request to the application pool, web site or FTP site handler named by the category, and reloads
 * _sourceManager only after a success. Event log and diagnostics clears do not delete anything:
 * they store a UTC cut-off time in the JSON settings file and push the model into _settings. Event
 * log and diagnostics views pass paging, filter and level options to helper classes and return the
 * result with templates. Errors, whether thrown or reported, come back through
 * CreateSafeErrorResponse rather than escaping the endpoint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Web;
using System.Text.Json.Nodes;
using Gallerel.Libraries.Api.Extensions;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.WindowsServer.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    public partial class ServiceApi : MonitoringAgentServiceApiBase,
        IActionsWindowsServer,
        IActionsWindowsServices,
        IActionsWindowsScheduledTasks,
        IActionsEventLog,
        IActionsNetwork,
        IActionsPowerShell,
        IMonitorAgentService_Metrics_DynamicValues,
        IActionsCpu,
        IActionsMemory,
        IActionsDisk,
        IActionsPing,
        IActionsCertificate,
        IActionsIis,
        IActionsDiagnostics
    {
        /// <summary>
        /// Only the category "X509 Certificate - Current User" maps to the current user's store;
        /// any other category, including IIS or unknown ones, falls through to the local machine
        /// store.
        /// </summary>
        private static StoreLocation DetermineCertificateStoreLocation(string categoryName)
        {
            if (Strings.Compare(categoryName, "X509 Certificate - Current User", true))
                return StoreLocation.CurrentUser;

            return StoreLocation.LocalMachine;
        }

        /// <summary>
        /// Returns a new list of the server's valid certificates whose Impersonated flag equals
        /// impersonate and whose store location equals storeLocation. If CertificatesUsages or its
        /// ValidCertificates list is null, the result is an empty list, never null, so callers can
        /// search it without a null check.
        /// </summary>
        private static List<Models.Data.Certificate> FilterCertificatesByStoreAndImpersonation(
            WindowsServerEntry windowsServer,
            StoreLocation storeLocation,
            bool impersonate)
        {
            var certificates = new List<Models.Data.Certificate>();
            if (windowsServer.CertificatesUsages?.ValidCertificates != null)
            {
                foreach (var cert in windowsServer.CertificatesUsages.ValidCertificates)
                {
                    if (cert.Impersonated == impersonate && cert.CertificateStoreLocation == storeLocation)
                    {
                        certificates.Add(cert);
                    }
                }
            }
            return certificates;
        }

        /// <summary>
        /// Picks the first certificate whose friendly name, issuer simple name and subject simple
        /// name all match, each checked with Strings.Compare and its true flag. Returns null when
        /// none match or the list is empty, so callers must handle a missing certificate.
        /// </summary>
        private static Models.Data.Certificate FindMatchingCertificate(
            List<Models.Data.Certificate> certificates,
            string friendlyName,
            string issuedBy,
            string issuedTo)
        {
            return certificates.FirstOrDefault(c =>
                Strings.Compare(c.FriendlyName, friendlyName, true) &&
                Strings.Compare(c.IssuerSimpleName, issuedBy, true) &&
                Strings.Compare(c.SubjectSimpleName, issuedTo, true));
        }

        /// <summary>
        /// Shared driver for the IIS actions. A handler reports failure by returning an empty
        /// success message, and the error text then goes back with StatusOk false. A category that
        /// no handler serves throws InvalidOperationException, which the catch below turns into the
        /// generic "Cannot &lt;action&gt; IIS resource" error.
        /// </summary>
        private ApiCollection ExecuteIISAction(string resourceName, string categoryName, string applicationName, string action)
        {
            // Decodes the three route values in place, so the server lookup and the messages below
            // use the decoded text.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            try
            {
                var (_, windowsServer) = GetGroupAndServerFromApplicationName(applicationName);
                // A null server means no configured Windows Server matches the application name,
                // so no IIS call is attempted.
                if (windowsServer == null)
                {
                    return CreateSafeErrorResponse($"Cannot perform '{action}' action on {resourceName}. Cannot find any Windows Server matching configuration from Application Name: {applicationName}.", null, resourceName);
                }

                var (successMessage, errorMessage) = ExecuteActionOnResource(windowsServer, resourceName, categoryName, action);

                // An action name that a handler does not recognise returns two empty strings, so
                // it also ends here as a failure with an empty message.
                if (string.IsNullOrEmpty(successMessage))
                {
                    var error = new ExecutedActionMessage
                    {
                        StatusOk = false,
                        Message = errorMessage
                    };
                    return CreateExecuteResponse(error);
                }

                // Reloads the monitoring sources only after a successful action. Failed actions
                // leave the sources as they were.
                _sourceManager.Reload();

                var success = new ExecutedActionMessage
                {
                    StatusOk = true,
                    Message = successMessage
                };
                return CreateExecuteResponse(success);
            }
            catch (Exception e)
            {
                return CreateSafeErrorResponse($"Cannot {action.ToLower()} IIS resource '{resourceName}'.", e, resourceName);
            }
        }

        /// <summary>
        /// Chooses the handler by category: "IIS - Application Pool", "IIS - Web Site" or "IIS -
        /// FTP Site", tested in that order. Every handler returns a pair in which exactly one
        /// message is non-empty for Start, Stop and Recycle, and both are empty for any other
        /// action.
        /// </summary>
        private static (string SuccessMessage, string ErrorMessage) ExecuteActionOnResource(
            WindowsServerEntry windowsServer,
            string resourceName,
            string categoryName,
            string action)
        {
            if (Strings.Compare(categoryName, "IIS - Application Pool", true))
            {
                return ExecuteApplicationPoolAction(windowsServer, resourceName, action);
            }

            if (Strings.Compare(categoryName, "IIS - Web Site", true))
            {
                return ExecuteWebSiteAction(windowsServer, resourceName, action);
            }

            if (Strings.Compare(categoryName, "IIS - FTP Site", true))
            {
                return ExecuteFtpSiteAction(windowsServer, resourceName, action);
            }

            throw new InvalidOperationException($"Category '{categoryName}' does not match any of the Categories implementing the {action} Action.");
        }

        /// <summary>
        /// Runs Start, Stop or Recycle on the named application pool through IisHelper. A false
        /// return from the helper becomes the error message, and a true return becomes the success
        /// message. The action string is matched exactly, so "start" gets neither message.
        /// </summary>
        private static (string SuccessMessage, string ErrorMessage) ExecuteApplicationPoolAction(
            WindowsServerEntry windowsServer,
            string resourceName,
            string action)
        {
            if (action == "Start")
            {
                if (!IisHelper.StartApplicationPool(windowsServer, resourceName))
                {
                    return (string.Empty, $"Unable to start application pool '{resourceName}' on server '{windowsServer.Address}'. Please check server status and permissions.");
                }
                return ($"Application pool '{resourceName}' on server '{windowsServer.Address}' has been started", string.Empty);
            }

            if (action == "Stop")
            {
                if (!IisHelper.StopApplicationPool(windowsServer, resourceName))
                {
                    // The stop messages name the server by Name, while the start and recycle
                    // messages use Address.
                    return (string.Empty, $"Unable to stop application pool '{resourceName}' on server '{windowsServer.Name}'. Please check server status and permissions.");
                }
                return ($"Application pool '{resourceName}' on server '{windowsServer.Name}' has been stopped", string.Empty);
            }

            if (action == "Recycle")
            {
                if (!IisHelper.RecycleApplicationPool(windowsServer, resourceName))
                {
                    return (string.Empty, $"Unable to recycle application pool '{resourceName}' on server '{windowsServer.Address}'. Please check server status and permissions.");
                }
                return ($"Application pool '{resourceName}' on server '{windowsServer.Address}' has been recycled", string.Empty);
            }

            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// Same pattern as the application pool handler, for web sites. "Recycle" calls
        /// RecycleWebSite and reports the result as a restart.
        /// </summary>
        private static (string SuccessMessage, string ErrorMessage) ExecuteWebSiteAction(
            WindowsServerEntry windowsServer,
            string resourceName,
            string action)
        {
            if (action == "Start")
            {
                if (!IisHelper.StartWebSite(windowsServer, resourceName))
                {
                    return (string.Empty, $"Unable to start website '{resourceName}' on server '{windowsServer.Address}'. Please check website configuration and server status.");
                }
                return ($"Web site '{resourceName}' on server '{windowsServer.Address}' has been started", string.Empty);
            }

            if (action == "Stop")
            {
                if (!IisHelper.StopWebSite(windowsServer, resourceName))
                {
                    return (string.Empty, $"Unable to stop website '{resourceName}' on server '{windowsServer.Address}'. Please check website configuration and server status.");
                }
                return ($"Web site '{resourceName}' on server '{windowsServer.Address}' has been stopped", string.Empty);
            }

            if (action == "Recycle")
            {
                if (!IisHelper.RecycleWebSite(windowsServer, resourceName))
                {
                    return (string.Empty, $"Unable to restart website '{resourceName}' on server '{windowsServer.Address}'. Please check website configuration and server status.");
                }
                return ($"Web site '{resourceName}' on server '{windowsServer.Address}' has been successfully restarted", string.Empty);
            }

            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// FTP sites are driven through one generic IisHelper call with the method name "Start" or
        /// "Stop". The error texts read a false return as the site already being in the requested
        /// state.
        /// </summary>
        private static (string SuccessMessage, string ErrorMessage) ExecuteFtpSiteAction(
            WindowsServerEntry windowsServer,
            string resourceName,
            string action)
        {
            if (action == "Start")
            {
                if (!IisHelper.ExecuteFtpSiteMethod(windowsServer, resourceName, "Start"))
                {
                    return (string.Empty, $"FTP Site '{resourceName}' is already running.");
                }
                return ($"IIS FTP site '{resourceName}' on server '{windowsServer.Address}' started successfully", string.Empty);
            }

            if (action == "Stop")
            {
                if (!IisHelper.ExecuteFtpSiteMethod(windowsServer, resourceName, "Stop"))
                {
                    return (string.Empty, $"FTP Site '{resourceName}' is already stopped.");
                }
                return ($"IIS FTP site '{resourceName}' on server '{windowsServer.Address}' stopped successfully", string.Empty);
            }

            if (action == "Recycle")
            {
                // A recycle is a stop followed by a start. The stop result is ignored, so a site
                // that was already stopped can still be recycled, and only a failed start is
                // reported.
                IisHelper.ExecuteFtpSiteMethod(windowsServer, resourceName, "Stop");
                if (!IisHelper.ExecuteFtpSiteMethod(windowsServer, resourceName, "Start"))
                {
                    return (string.Empty, $"Unable to restart FTP Site. The FTP site '{resourceName}' is in the stopped state.");
                }
                return ($"IIS FTP site '{resourceName}' on server '{windowsServer.Address}' restarted successfully", string.Empty);
            }

            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// Handles the application pool modal. data must be JSON with an "action" field and an
        /// "applicationPoolName" field, and the pool name replaces the resourceName from the route.
        /// For example, {"action":"Recycle","applicationPoolName":"Pool1"} becomes
        /// ExecuteIISAction("Pool1", "IIS - Application Pool", applicationName, "Recycle").
        /// </summary>
        public ApiCollection ModalAction(string resourceName, string categoryName, string applicationName, string data)
        {
            string action1;
            try
            {
                // Malformed JSON, or a field that cannot be cast to string, throws here and is
                // reported as an unreadable request. The casts of the two fields happen inside the
                // try for the same reason.
                dynamic action = JsonConvert.DeserializeObject(data);
                action1 = (string) action.action;
                resourceName = (string) action.applicationPoolName;
            }
            catch (Exception e)
            {
                return CreateSafeErrorResponse("Cannot read the modal action request.", e, resourceName);
            }
            // Whatever category came with the route, the modal only acts on application pools.
            categoryName = "IIS - Application Pool";

            // The incoming action is checked with Strings.Compare and its true flag, but the
            // handlers receive the fixed names "Start", "Stop" or "Recycle", which they match
            // exactly.
            if (Strings.Compare(action1, "Start", true))
            {
                return ExecuteIISAction(resourceName, categoryName, applicationName, "Start");
            }

            if (Strings.Compare(action1, "Stop", true))
            {
                return ExecuteIISAction(resourceName, categoryName, applicationName, "Stop");
            }

            if (Strings.Compare(action1, "Recycle", true))
            {
                return ExecuteIISAction(resourceName, categoryName, applicationName, "Recycle");
            }

            // An action that matches none of the three names gets an error response and reaches no
            // IIS call.
            return CreateSafeErrorResponse($"Invalid action '{action1}' for modal operation.", null, resourceName);
        }

        /// <summary>
        /// Validation results go back to the caller through errors. The settings below are applied
        /// and written after the validation call whatever it reports.
        /// </summary>
        private void SaveSettingsAndClearCache(SettingsModel settingsModel, out List<Error> errors)
        {
            // Validate
            settingsModel.IsValidConfiguration(out errors);

            // The debug flag and environment are copied into the live _settings before the file is
            // written, and the rest of the model follows through UpdateServiceSettingsFromModel
            // after the cache entry is removed.
            _settings.EnableDebugOutput = settingsModel.Debug;
            _settings.Environment = settingsModel.Environment;

            WriteToSettingsFileJson(settingsModel);

            // Clear CACHE
            var cache = new Cache();
            // Removes the entry stored under _configurationCacheKey through a new Cache instance,
            // after the new settings file has been written.
            cache.Remove(_configurationCacheKey);

            Core.UpdateServiceSettingsFromModel(ref _settings, settingsModel);
            // Reloads the monitoring sources last, after both the file and _settings hold the new
            // values.
            _sourceManager.Reload();
        }

        /// <summary>
        /// "Clears" an event log by storing the current UTC time, per server address, on the named
        /// EventLogOptions entry of the settings file. Events themselves are not touched.
        /// </summary>
        public ApiCollection EventLog_Clear(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
                // One timestamp is taken and used both for the stored value and for the success
                // message, so the two match.
                var now = DateTime.Now;
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                // The group and server are resolved from the settings model read from the file,
                // because that model is the one modified and written back.
                var (group, server) = GetGroupAndServerFromApplicationNameFromModel(applicationName, settingsModel);

                // Check if configuration already exists
                var existingSettings = group.EventLogOptions.First(l => l.Name == resourceName)?.ClearSettings;

                // With no clear settings yet, a new list is created with one entry for this
                // server's address, holding the UTC time in round-trip "O" format, for example
                // "2024-01-02T03:04:05.0000000Z".
                if (existingSettings == null)
                {
                    // Add new configuration
                    existingSettings = new List<EventLogClearSetting>
                    {
                        new EventLogClearSetting
                        {
                            // Entries are keyed by server Address, so each server in the group
                            // keeps its own cut-off time.
                            Address = server.Address,
                            ClearDateTime = $"{now.ToUniversalTime():O}"
                        }
                    };

                    group.EventLogOptions.First(l => l.Name == resourceName).ClearSettings = existingSettings;
                }
                else
                {
                    // Existing configuration found, update it
                    var existingClearSetting = group.EventLogOptions.First(l => l.Name == resourceName).ClearSettings.FirstOrDefault(c => c.Address == server.Address);

                    // Another server has cleared this log before but this one has not, so an entry
                    // is added for this address.
                    if (existingClearSetting == null)
                    {
                        existingSettings.Add(
                            new EventLogClearSetting
                            {
                                Address = server.Address,
                                ClearDateTime = $"{now.ToUniversalTime():O}"
                            });
                    }
                    else
                    {
                        // This server already has an entry, so its time is overwritten in place
                        // and no duplicate entry is created.
                        existingClearSetting.ClearDateTime = $"{now.ToUniversalTime():O}";
                    }
                }


                // Save and refresh
                Core.UpdateServiceSettingsFromModel(ref _settings, settingsModel);
                // The live settings are updated before the file is written. Unlike
                // SaveSettingsAndClearCache, this path neither clears the configuration cache nor
                // reloads _sourceManager.
                WriteToSettingsFileJson(settingsModel);

                var success = new ExecutedActionMessage
                {
                    StatusOk = true,
                    Message = $"The Event Log configuration '{resourceName}' will no longer show events older than '{now:u}'"
                };

                return CreateExecuteResponse(success);
            }
            catch (Exception e)
            {
                return CreateSafeErrorResponse($"Cannot clear the event log for configuration: '{resourceName}'.", e, resourceName);
            }
        }

        /// <summary>
        /// Lists one page of events from the configured event log named by resourceName, with text,
        /// server, provider, event ID, date range and level filters. The filtering and paging are
        /// done by EventLogHelper.ActionList.
        /// </summary>
        public ApiCollection EventLog_List(string resourceName, string categoryName, string applicationName, int page, string filterLogText, string serverName, string filterProviderName, string EventId, string dateTimeFrom, string dateTimeTo, string levelInformation, string levelWarning, string levelError, string levelCritical)
        {
            try
            {
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);


                // The page size is fixed at 25 rows, so callers cannot choose it.
                const int defaultRowsPerPage = 25;

                var collection = new Collection
                {
                    Items = new List<Item>()
                };

                // Page numbers below 1 are treated as the first page, so page 0 or -3 shows page
                // 1.
                if (page <= 0) page = 1;

                var (group, server) = GetGroupAndServerFromApplicationName(applicationName);

                // A null server means the application name matches no Windows Server in the
                // settings, so no event log query is made.
                if (server == null)
                {
                    return CreateSafeErrorResponse($"Could not find any Windows Server configuration with the name {applicationName} in the " +
                                                   $"settings file.", null, resourceName);
                }

                // Parse & keep options
                if (!string.IsNullOrWhiteSpace(EventId) && !int.TryParse(EventId, out var _))
                {
                    // The event ID is only checked here. It is passed on as the original string,
                    // so an empty or blank ID means no ID filter, and "12a" is rejected.
                    return CreateSafeErrorResponse($"The Event ID: '{EventId}' is not a valid number.", null, resourceName);
                }

                // Determine what to view
                var logToView = group.EventLogOptions.FirstOrDefault(e => e.Name == resourceName);
                // resourceName must match an EventLogOptions Name exactly within the resolved
                // group.
                if (logToView == null)
                {
                    return CreateSafeErrorResponse($"Could not find any Event Log configuration with the name {resourceName} in the " +
                                                   $"settings file.", null, resourceName);
                }

                // A level is shown when its query value is missing or exactly "true". Any other
                // text turns it off, so "false", "1" and even "True" all hide that level.
                var brinfLevelInformation = string.IsNullOrEmpty(levelInformation) || levelInformation == "true";
                var levelWarn = string.IsNullOrEmpty(levelWarning) || levelWarning == "true";
                var levelErr = string.IsNullOrEmpty(levelError) || levelError == "true";
                var levelCrit = string.IsNullOrEmpty(levelCritical) || levelCritical == "true";
                // These two settings come from the log's configuration, not from the query, and
                // are passed on as separate switches next to the user's level choices.
                var includeInfo = logToView.IncludeInformationInMonitoring;
                var includeWarn = logToView.IncludeWarningInMonitoring;

                // Add items
                collection.Items.Add(new Item
                {
                    Data = EventLogHelper.ActionList(group, server, logToView, page, defaultRowsPerPage,
                        filterLogText: filterLogText,
                        serverName: serverName,
                        providerName: filterProviderName, eventId: EventId,
                        dateTimeFrom: dateTimeFrom, dateTimeTo: dateTimeTo,
                        levelInformation: brinfLevelInformation, levelWarning: levelWarn, levelError: levelErr, levelCritical: levelCrit,
                        includeInformationInMonitoring: includeInfo, includeWarningInMonitoring: includeWarn)
                });

                // Add Template
                collection.Template = GetTemplates(new List<string> { "_CommonScripts", "EventLog_List" });

                // The collection holds one item with the helper's data, plus the shared script
                // template and the EventLog_List template.
                return Response_Ok_WithEtag(collection);
            }
            catch (Exception e)
            {
                return CreateSafeErrorResponse($"Cannot list log events for '{resourceName}' from server '{applicationName}'.", e, resourceName);
            }
        }

        /// <summary>
        /// Shows agent diagnostics log entries. The filter is a JSON string that is parsed and
        /// normalised into DiagnosticsLogQueryOptions, and entries are then limited by the cut-off
        /// time stored by Diagnostics_Clear.
        /// </summary>
        public ApiCollection Diagnostics_View(string resourceName, string categoryName, string applicationName, int page, string filter, int pageSize)
        {
            try
            {
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                // Non-positive paging values are replaced: page becomes 1 and pageSize becomes
                // 100, so a request with pageSize 0 gets 100 rows.
                if (page <= 0) page = 1;
                if (pageSize <= 0) pageSize = 100;

                var filterInput = ParseDiagnosticsFilter(filter);
                NormalizeDiagnosticsFilter(filterInput);

                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                // With no level chosen, the view defaults to "ERROR,FATAL". This default is
                // applied after NormalizeDiagnosticsFilter, so normalisation never sees it.
                if (string.IsNullOrWhiteSpace(filterInput.Level))
                {
                    filterInput.Level = "ERROR,FATAL";
                }

                var options = new DiagnosticsLogHelper.DiagnosticsLogQueryOptions
                {
                    Page = page,
                    PageSize = pageSize,
                    Level = filterInput.Level,
                    SearchText = filterInput.SearchText,
                    GroupBy = filterInput.GroupBy,
                    Logger = filterInput.Logger,
                    Ndc = filterInput.Ndc
                };

                // A date bound is set only when TryParseFilterDate succeeds. An empty or
                // unreadable date leaves that side of the range open instead of failing the
                // request.
                if (TryParseFilterDate(filterInput.FromUtc, out var fromUtc))
                {
                    options.FromUtc = fromUtc;
                }

                if (TryParseFilterDate(filterInput.ToUtc, out var toUtc))
                {
                    options.ToUtc = toUtc;
                }

                GroupConfiguration group = null;
                WindowsServerEntry server = null;

                // The server lookup is optional. An empty application name or a failed lookup
                // leaves group and server null, and the view is still built without them.
                if (!string.IsNullOrWhiteSpace(applicationName))
                {
                    try
                    {
                        (group, server) = GetGroupAndServerFromApplicationName(applicationName);
                    }
                    catch
                    {
                        // Best-effort: if config can't be found, still render
                    }
                }

                var collection = new Collection
                {
                    Items = new List<Item>
                    {
                        new Item
                        {
                            // The stored cut-off is passed as null when the settings have no
                            // DiagnosticsOptions, which is the case before any clear.
                            Data = DiagnosticsLogHelper.BuildDiagnosticsView(
                                    resourceName,
                                    categoryName,
                                    applicationName,
                                    options,
                                    settingsModel.DiagnosticsOptions?.ClearDateTime,
                                    group,
                                    server)
                        }
                    },
                    Template = GetTemplates(new List<string> { "_CommonScripts", "Diagnostics_View" })
                };

                return Response_Ok_WithEtag(collection);
            }
            catch (Exception e)
            {
                return CreateSafeErrorResponse($"Cannot view diagnostics for '{resourceName}'.", e, resourceName);
            }
        }

        /// <summary>
        /// Sets the diagnostics cut-off to the current UTC time in the settings file. Entries are
        /// hidden by later views, not deleted.
        /// </summary>
        public ApiCollection Diagnostics_Clear(string resourceName, string categoryName, string applicationName)
        {
            try
            {
                StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

                var now = DateTime.Now;
                var settingsModel = ReadFromSettingsFileJson<SettingsModel>();

                // DiagnosticsOptions is created on first use, so the first clear on an agent also
                // works.
                if (settingsModel.DiagnosticsOptions == null)
                {
                    settingsModel.DiagnosticsOptions = new Models.Settings.DiagnosticsOptions();
                }

                // The cut-off is stored as a UTC DateTime. The success message shows the same
                // moment formatted from the local time.
                settingsModel.DiagnosticsOptions.ClearDateTime = now.ToUniversalTime();

                Core.UpdateServiceSettingsFromModel(ref _settings, settingsModel);
                WriteToSettingsFileJson(settingsModel);

                // The monitoring cache is cleared after the settings are saved, so cached data
                // from before the new cut-off is not served.
                DiagnosticsLogHelper.ClearMonitoringCache();

                return CreateExecuteResponse(new ExecutedActionMessage
                {
                    StatusOk = true,
                    Message = $"Diagnostics will no longer show entries older than '{now:u}' for this agent"
                });
            }
            catch (Exception e)
            {
                return CreateSafeErrorResponse($"Cannot clear diagnostics for '{resourceName}'.", e, resourceName);
            }
        }

        /// <summary>
        /// Turns the filter JSON into a DiagnosticsFilterInput and never returns null. A blank
        /// string, the JSON literal null, or JSON that fails to parse all give an empty filter
        /// object, so a bad filter shows the default view instead of an error.
        /// </summary>
        private static DiagnosticsFilterInput ParseDiagnosticsFilter(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return new DiagnosticsFilterInput();
            }

            try
            {
                return JsonConvert.DeserializeObject<DiagnosticsFilterInput>(filter) ?? new DiagnosticsFilterInput();
            }
            catch (JsonException)
            {
                return new DiagnosticsFilterInput();
            }
        }
    }
}
