/*
 * Serves the monitoring agent's source, configuration and ping graph web calls, each guarded by an
 * authentication check. Saving a configuration runs in a fixed order: read the isRestore query
 * flag, authenticate, deserialize and upgrade the JSON, validate it, check changed PowerShell
 * scripts against the stored settings, apply it to the in-memory settings, write the file, reload
 * the source manager, drop the cached configuration and trigger the coordinator. The source is
 * served from a time-limited LazyCache entry. The metrics manager is not built in the constructor;
 * a double-checked lock creates it on first use.
 */
using LazyCache;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Contracts.ServiceContracts.MonitorAgent;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Converters;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.DataSet;
using Gallerel.Libraries.Models.Generic.Metrics.Interfaces;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Helpers;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data.Interfaces;
using Gallerel.MonitoringAgent.WindowsServer.Models.Metrics;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.WorkerItems;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Gallerel.MonitoringAgent.WindowsServer
{
    /// <summary>
    /// Monitoring Agent ServiceApi contains the ServiceContracts.
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Contracts.ServiceContracts.IMonitorAgentService" />
    /// <seealso cref="Gallerel.Libraries.Contracts.ServiceContracts.IBaseContract" />
    public partial class ServiceApi : MonitoringAgentServiceApiBase,
        Contracts.IActionsWindowsServer,
        Contracts.IActionsWindowsServices,
        Contracts.IActionsWindowsScheduledTasks,
        Contracts.IActionsEventLog,
        Contracts.IActionsNetwork,
        Contracts.IActionsPowerShell,
        IMonitorAgentService_Metrics_DynamicValues,
        Contracts.IActionsCpu,
        Contracts.IActionsMemory,
        Contracts.IActionsDisk,
        Contracts.IActionsPing,
        Contracts.IActionsCertificate,
        Contracts.IActionsIis,
        Contracts.IActionsDiagnostics
    {
        /// <summary>
        /// Guards the one-time creation of the metrics manager so concurrent first requests build
        /// it only once.
        /// </summary>
        private readonly object _metricsInitLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceApi" /> class.
        /// </summary>
        /// <param name="sourceManager"></param>
        /// <param name="version"></param>
        /// <param name="apiConnection"></param>
        /// <param name="currentUser"></param>
        /// <param name="settings"></param>
        /// <param name="windowsServerCoordinator"></param>
        public ServiceApi(ref SourceManager sourceManager,
                                    string version,
                                    ref ApiConnection apiConnection,
                                    string currentUser,
                                    ref IServiceSettings settings,
                                    ref WindowsServerCoordinatorWorkerItem windowsServerCoordinator) : base(version, ref apiConnection, currentUser, ref settings, typeof(Core))
        {
            // The cast throws InvalidCastException if the supplied settings are not
            // ExtendedServiceSettings, so construction fails rather than running with a partial
            // settings type.
            _settings = (ExtendedServiceSettings)settings;
            _sourceManager = sourceManager;
            // A new GUID per instance keeps this instance's configuration cache key separate from
            // any other; SaveConfiguration removes the entry under this key.
            _configurationCacheKey = Guid.NewGuid().ToString();

            // Only for delayed execution.
            _windowsServerCoordinator = windowsServerCoordinator;
            // Holds the cached source under the key "api/Source".
            _cache = new CachingService();

            // _metricsManager is lazy-loaded on first metrics request
        }

        /// <summary>
        /// Ensures MetricsManager is initialized. Called on first metrics request.
        /// Uses double-checked locking for thread safety.
        /// </summary>
        private void EnsureMetricsInitialized()
        {
            // Fast path that skips the lock once initialization has completed.
            if (_metricsInitialized) return;

            lock (_metricsInitLock)
            {
                // Checked again inside the lock because another thread may have finished
                // initialization while this one waited.
                if (_metricsInitialized) return;

                // The flag is set only after EnsureInitialized returns, so if creation throws the
                // flag stays false and the next metrics request retries.
                _metricsManager = new MetricsManager(_settings);
                _metricsManager.EnsureInitialized();
                _metricsInitialized = true;
            }
        }

        #region IBaseContract

        /// <summary>
        /// Get Source configuration settings.
        /// </summary>
        /// <returns>
        /// Source configuration settings
        /// </returns>
        public override Source Source()
        {
            // Unauthenticated callers get the unauthorized response without the cache being read
            // or filled.
            if (!IsAuthenticated())
                return Source_Unauthorized();

            // The factory runs only when the entry is missing or expired, with an absolute expiry
            // of DefaultCacheTime seconds; with 30 the source is rebuilt at most once every 30
            // seconds. SaveConfiguration does not remove this key, so the entry lasts until it
            // expires.
            var source = _cache.GetOrAdd(
                 "api/Source",
                 () => _sourceManager.GetSource(),
                 DateTimeOffset.Now.AddSeconds(_settings.DefaultCacheTime));

            return Source_Ok_WithEtag(source);
        }

        /// <summary>
        /// Get Remove Resource Configuration
        /// </summary>
        /// <returns></returns>
        public override ApiCollection Configuration()
        {
            // Any exception, including one from the authentication check, is logged and turned
            // into a 500 response.
            try
            {
                if (!IsAuthenticated())
                    return Response_Unauthorized();

                return Response_Ok_WithEtag(GetCollectionConfiguration());
            }
            catch (Exception ex)
            {
                var errorMsg = $"Cannot retrieve configuration data. Error: {ex.Message}";
                LogError(errorMsg, ex);
                return Response_InternalServerError("500", "Configuration Error", errorMsg + " Please review the diagnostics files for additional information");
            }
        }

        /// <summary>
        /// Save settings to file
        /// </summary>
        /// <returns>
        /// Return current Remove Resource Configuration
        /// </returns>
        /// <param name="configuration">The configuration.</param>
        public override ApiCollection SaveConfiguration(string configuration)
        {
            var isBackupRestore = false;

            try
            {
                // If the key is absent, QueryParameters returns null and the flag stays false. If
                // there is no current web operation context, the access throws and the catch below
                // falls back to false.
                var isRestoreQueryValue = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["isRestore"];
                // Boolean.TryParse accepts only "true" or "false", ignoring case; a value such as
                // "1" is logged and treated as false.
                if (isRestoreQueryValue != null && !Boolean.TryParse(isRestoreQueryValue, out isBackupRestore))
                {
                    LogError($"Failed to parse isRestore from query params value '{isRestoreQueryValue}', defaulting to false.");
                    isBackupRestore = false;
                }
            }
            catch
            {
                // Ignore and default to false
                isBackupRestore = false;
            }

            try
            {
                // Authentication is checked only after the query flag is read; reading the flag
                // has no effect beyond logging.
                if (!IsAuthenticated())
                    return Response_Unauthorized();

                // The JSON is deserialized as a remote configuration with protection and transport
                // flags, upgraded to the latest version, then cast. A null result passes through
                // the cast and is caught by the check below.
                var incomingSettingsModel = (SettingsModel)Core.RefreshToLatestVersion(JsonToSettings<RemoteConfigurationSettingsModel>(configuration, ProtectedStringConverterSettings.AddProtection | ProtectedStringConverterSettings.IncludeTransportSecurityNoEncryption));

                if (incomingSettingsModel == null)
                {
                    LogError(string.Format("Cannot convert settings to SettingsModel. SettingsModel value: {0}", incomingSettingsModel));
                    return Response_BadRequest("500", "Settings Conversion Error", $"Provide valid configuration settings. Settings model cannot be empty or null.");
                }

                // Validation errors are returned in a 400 response and nothing is saved or
                // reloaded.
                if (!incomingSettingsModel.IsValidConfiguration(out var validationErrors))
                {
                    return Response_BadRequest("400", "Configuration Validation Error", $"Correct the configuration errors before saving", validationErrors);
                }

                // The stored settings are loaded before anything is overwritten so changed
                // PowerShell scripts can be found by comparison.
                var currentSettingsModel = LoadSettings();
                // Must run before the settings are applied and written. It can throw to block the
                // save, or during a restore it disables scripts in the incoming model, which are
                // then saved disabled.
                ValidatePowerShellCollectionPasswordsForChangedScripts(currentSettingsModel, incomingSettingsModel, isBackupRestore);

                // The in-memory settings are updated before the file is written and before the
                // source manager reloads.
                Core.UpdateServiceSettingsFromModel(ref _settings, incomingSettingsModel);

                // Save the Json File.
                WriteToSettingsFileJson(incomingSettingsModel);

                // Reloaded after the file write so the source is rebuilt from the saved
                // configuration.
                _sourceManager.Reload();

                // Remove cache
                new Cache().Remove(_configurationCacheKey);

                // Triggers the coordinator immediately instead of waiting for its next scheduled
                // run.
                _windowsServerCoordinator.RunNow();

                // Answers with the rebuilt configuration through Response_Ok rather than the ETag
                // variant used by Configuration.
                return Response_Ok(GetCollectionConfiguration());
            }
            catch (PowerShellPasswordReentryRequiredException ex)
            {
                // A missing password is reported as a 400 carrying the exception text, not as a
                // server error.
                LogError(ex.Message, ex);
                return Response_BadRequest("400", "PowerShell Password Required", ex.Message);
            }
            catch (Exception ex)
            {
                var errorMsg = $"Unable to save the configuration due to an error. ";
                LogError(errorMsg, ex);
                return Response_InternalServerError("500", "Configuration Save Error", errorMsg + $". Please review the diagnostics files for additional information.");
            }
        }

        /// <summary>
        /// Collects every blocked change before throwing one exception. Example: a changed script
        /// whose body changed and which has modified user actions X and Y yields three entries, the
        /// script plus "User Action Script 'X'" and "'Y'".
        /// </summary>
        private static void ValidatePowerShellCollectionPasswordsForChangedScripts(SettingsModel currentSettingsModel, SettingsModel incomingSettingsModel, bool isBackupRestore)
        {
            var changedScripts = FindPowerShellSecuritySensitiveChanges(currentSettingsModel, incomingSettingsModel);
            // With no security-sensitive changes, no password check is needed.
            if (changedScripts.Count == 0)
                return;

            var missingScriptNames = new List<string>();

            foreach (var changedScript in changedScripts)
            {
                // A re-entered password for the script's collection clears that script.
                if (HasCollectionPasswordBeenReentered(changedScript.NewCollection))
                    continue;

                // During a restore the script is disabled in the incoming model rather than
                // blocking the save.
                if (isBackupRestore)
                {
                    // During backup restore, disable the changed script instead of returning BadRequest.
                    // This allows guaranteed creation for misconfigured or missing information.
                    changedScript.NewScript.Enabled = false;
                    continue;
                }

                var scriptIdentifier = $"Group '{changedScript.GroupName}', Collection '{changedScript.CollectionName}', Script '{changedScript.ScriptName}'";
                // Remembering the count shows whether this script added any entry.
                var issueCountBefore = missingScriptNames.Count;

                if (changedScript.ScriptItselfChanged)
                {
                    missingScriptNames.Add(scriptIdentifier);
                }

                foreach (var modifiedUserActionName in changedScript.ModifiedUserActionNames)
                {
                    missingScriptNames.Add($"{scriptIdentifier}, User Action Script '{modifiedUserActionName}'");
                }

                // Ensures every blocked script is named at least once, even when neither the
                // script body nor any user action is flagged.
                if (missingScriptNames.Count == issueCountBefore)
                {
                    missingScriptNames.Add(scriptIdentifier);
                }
            }

            // Throwing once after the loop lists all blocked scripts, joined with "; ", in one
            // message.
            if (missingScriptNames.Count > 0)
            {
                var affectedScripts = string.Join("; ", missingScriptNames);
                throw new PowerShellPasswordReentryRequiredException(
                    $"Enabling or editing PowerShell scripts requires re-entering an unencrypted password for the affected collection authentication for security reasons. Blocked changes: {affectedScripts}. Re-enter the password in the relevant Authentication tabs.");
            }
        }
        #endregion

        #region Private helpers

        /// <summary>
        /// Processes ping graph data for a specific resource name and adds it to the response.
        /// </summary>
        /// <param name="resourceName">The ping resource name to process.</param>
        /// <param name="graphAction">The graph action containing the requested days and configuration.</param>
        /// <param name="response">The graph response to add the dataset to.</param>
        /// <param name="group">The group configuration containing ping options.</param>
        /// <param name="crm">Current metric response.</param>
        private void ProcessPingGraph(
            string resourceName,
            GraphAction graphAction,
            GraphLineResponse response,
            GroupConfiguration group,
            dynamic crm)
        {
            // The scale and name are set before any early return, so the response keeps its axes
            // and title even when no dataset is added.
            response.Options = GetTimeScale(graphAction, new List<IYAxesScale>()
                {
                    new LineYAxesLableTicksBeginAtZeroScale("Milliseconds")
                });
            response.Name = "Ping response time";

            // Find the configured ping target by its friendly name
            var pingOptions = group.PingOptions.FirstOrDefault(po => po.Name == resourceName);
            // No ping option has this friendly name, so no dataset is added.
            if (pingOptions == null)
                return;

            var resourceAddress = pingOptions.Address;

            // Without any history for the resource there is nothing to show.
            if (!crm.PingResponseTimesHistory.ContainsKey(resourceAddress))
                return;

            // Retrieve historical metrics for the resource.
            List<IStatistic> pingStats = null;
            // crm is dynamic, so these lookups are bound at run time. Metrics filtered by the
            // graph action are preferred, and the full history is the fallback when they are
            // absent or empty.
            if (crm.PingResponseTimesMetrics.ContainsKey(resourceAddress))
            {
                pingStats = GetMetrics(graphAction, crm.PingResponseTimesMetrics[resourceAddress]);
            }

            // Fallback to the full history if needed.
            if (pingStats == null || pingStats.Count == 0)
            {
                // Only reached when history exists for the address, as checked above.
                pingStats = crm.PingResponseTimesHistory[resourceAddress].GetData();
            }

            // Always populate the labelsSource using the first available dataset.
            PopulateLabelsIfEmpty(response, pingStats);

            // Convert the retrieved data into a line dataset and evaluate the status.
            var lineDataSet = PingHelper.ConvertToLineDoubleDataSet(ref _settings, pingStats, resourceAddress);
            // Only the status code is kept; the evaluation message is discarded.
            var statusCode = PingHelper.EvaluatePing(pingStats, pingOptions, out string _);

            // Apply color styling based on the evaluation status.
            lineDataSet = ApplyStatusCodeColor(lineDataSet, statusCode);

            // For non-error cases, also apply an alternating color cycle.
            if (statusCode == ResourceStatusCode.Ok)
            {
                // The count of datasets already added picks the alternating colour, so successive
                // healthy ping lines differ. Non-Ok lines keep their status colour.
                lineDataSet = ApplyAlternatingColor(lineDataSet, response.Datasets.Count);
            }

            // Added last, so the count used for the colour above excludes this dataset.
            response.Datasets.Add(lineDataSet);
        }

        #endregion
    }
}
