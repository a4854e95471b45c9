/*
 * Runs the BizTalk monitoring agent as a service: the constructor builds a SourceManager and a
 * ServiceApi, starts the web service host and registers an AgentWorkItem that is handed
 * StartOnEnabled and StopOnEnabled as callbacks. StartOnEnabled checks the connection strings, the
 * BizTalk assemblies and the management database version, prepares the agent database and metrics
 * persistence, and then registers and starts the monitoring work items. StopOnEnabled stops and
 * removes every work item except the AgentWorkItem. The source manager, metrics manager and
 * settings are passed by ref to the API and to each work item, and InitDatabase must run before
 * StartWorkerThreads so the metrics manager exists. The static RefreshToLatestVersion upgrades a
 * stored SettingsModel one version step at a time and fills in missing sections.
 */
using Microsoft.BizTalk.ExplorerOM;
using Microsoft.BizTalk.Operations;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Core;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.BizTalk.Connectors;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings;
using Gallerel.MonitoringAgent.BizTalk.Models.TrackingSettings;
using Gallerel.MonitoringAgent.BizTalk.WorkerItems;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using Tracking = Gallerel.MonitoringAgent.BizTalk.Models.TrackingSettings.Tracking;

namespace Gallerel.MonitoringAgent.BizTalk
{
    /// <summary>
    /// Core to Monitoring Agent for BizTalk. Handles the WorkerItems executed in the service.
    /// </summary>
    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        /// <summary>
        /// Shared with ServiceApi and every BizTalk work item through ref parameters.
        /// StartOnEnabled calls Init on it before any work item that uses it is created.
        /// </summary>
        private SourceManager _sourceManager;
        /// <summary>
        /// Stays null until InitDatabase runs in the first StartOnEnabled. After that it is rebuilt
        /// on every start and handed to the spool and metrics work items.
        /// </summary>
        private MetricsManager _metricsManager;
        /// <summary>
        /// Decides three things: whether the web host opens a Windows service host, whether the
        /// database installer runs, and whether the first startup steps are logged through
        /// LogInformation.
        /// </summary>
        private readonly bool _openWindowsServiceHost;
        /// <summary>
        /// Read once in the constructor through a cast to ExtendedServiceSettings. The cast throws
        /// InvalidCastException if the settings object is any other type.
        /// </summary>
        private readonly bool _useHighAvailability;
        private readonly ServiceApi _serviceApi;
        /// <summary>
        /// Holds keys of the form description|issue|context, compared case-insensitively. Each
        /// distinct connection-string warning is logged at most once for the lifetime of this
        /// instance.
        /// </summary>
        private readonly HashSet<string> _connectionWarningCache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set only after a full StartOnEnabled that used LogInformation for its steps. Later
        /// restarts then log those steps through the plain Log overload.
        /// </summary>
        private bool _startupDatabaseLogged;

        /// <summary>
        /// Initializes a new instance of the <see cref="Core" /> class for Monitoring Agent for Microsoft BizTalk Server.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public Core(ref IServiceSettings settings, bool openWindowsServiceHost = true)
            : base(typeof(Core), ref settings)
        {
            // The base constructor has already run here, so _settings, workItemController,
            // _version, _apiConnection and _currentUser are available to the steps below.
            LogInformation("Init");

            // Both checks come before anything is built, so an exception from them stops
            // construction before the web host or any work item starts.
            VerifyEnvironment();
            VerifyIfSettingsFileExists("SettingsFile");

            this._openWindowsServiceHost = openWindowsServiceHost;
            _useHighAvailability = ((ExtendedServiceSettings)_settings).HighAvailability;

            // The source manager is only constructed here. Its Init call waits until
            // StartOnEnabled, after the database and connection checks.
            _sourceManager = new SourceManager(ref _settings, ref workItemController);

            // ServiceApi gets the source manager now but no metrics manager. InitDatabase later
            // hands one over through SetMetricsManager when database persistence is on.
            _serviceApi = new ServiceApi(ref _sourceManager, _version, ref _apiConnection, _currentUser, ref _settings);

            LogInformation("Starting Web Service Host");
            // The host is opened in the constructor, so the API is reachable before any monitoring
            // work item exists.
            StartWebServiceHost(typeof(ServiceApi), _serviceApi, openWindowsServiceHost);

            LogInformation("Creating new AgentWorkItem");
            // Polls every 15 seconds (15 converted to 15000 ms) and holds the start and stop
            // callbacks of this class. It is the only work item that StopOnEnabled leaves in
            // place.
            var agentWorkItem = new AgentWorkItem(TimeHelper.SecondsToMilliseconds(15), _currentUser, ref _settings, StartOnEnabled, StopOnEnabled);
            workItemController.AddWorkItem(agentWorkItem, true);

            LogInformation("StartAll on workItemController");
            // At this point the AgentWorkItem is the only registered item. The BizTalk work items
            // are added and started later by StartWorkerThreads.
            workItemController.StartAll();
        }

        /// <summary>
        /// Logs the debug.
        /// </summary>
        /// <param name="msg">The message.</param>
        protected void LogDebug(string msg)
        {
            // DebugFlag.DebugMode is the process-wide flag that RefreshToLatestVersion copies from
            // SettingsModel.Debug. Debug messages are therefore written at Information level only
            // while that flag is on.
            if (DebugFlag.DebugMode)
            {
                Log(msg, LogLevel.Information);
            }
        }

        /// <summary>
        /// Chooses between two logging calls for the same text. The preferInfo path uses
        /// LogInformation, and the other path uses the three-argument Log overload with a null
        /// third argument.
        /// </summary>
        private void LogStartupStep(string message, bool preferInfo)
        {
            if (preferInfo)
            {
                LogInformation(message);
                return;
            }

            Log(message, LogLevel.Information, null);
        }

        /// <summary>
        /// The BizTalk management connection string is also checked for a spaced trust flag. The
        /// Monitoring Agent connection string is checked only for SSPI, and only when the settings
        /// are ExtendedServiceSettings.
        /// </summary>
        private void ValidateConnectionStrings(string context)
        {
            ValidateConnectionString(_settings.ConnectionString, "BizTalk management database", true, context);

            if (_settings is ExtendedServiceSettings extendedSettings)
            {
                ValidateConnectionString(extendedSettings.MonitorAgentConnectionString, "Monitoring Agent database", false, context);
            }
        }

        private void ValidateConnectionString(string connectionString, string description, bool enforceCompactTrustFlag, string context)
        {
            // A missing or blank connection string produces no warning here. Later steps such as
            // VerifyBizTalkVersion deal with it instead.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return;
            }

            // This is a plain substring test, so "Integrated Security=SSPI" triggers it, as does
            // "sspi" anywhere in the string, including inside a password.
            if (connectionString.IndexOf("SSPI", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                EmitConnectionWarning(
                    $"{description}|SSPI|{context}",
                    $"{context}: The {description} connection string uses SSPI / Integrated Security. This legacy format is no longer supported and prevents the agent from connecting. Update the connection string to use explicit credentials without SSPI.");
            }

            if (enforceCompactTrustFlag)
            {
                // Neither spelling is a substring of the other. With "Trust Server
                // Certificate=True" alone the first test is true and the second false, so the
                // warning fires. If both spellings are present, no warning is logged.
                var hasSpacedTrustFlag = connectionString.IndexOf("Trust Server Certificate", StringComparison.OrdinalIgnoreCase) >= 0;
                var hasCompactTrustFlag = connectionString.IndexOf("TrustServerCertificate", StringComparison.OrdinalIgnoreCase) >= 0;

                if (hasSpacedTrustFlag && !hasCompactTrustFlag)
                {
                    EmitConnectionWarning(
                        $"{description}|TrustServerCertificate|{context}",
                        $"{context}: The {description} connection string uses 'Trust Server Certificate'. BizTalk requires 'TrustServerCertificate=True;' without spaces. Update the connection string to the supported format.");
                }
            }
        }

        private void EmitConnectionWarning(string cacheKey, string message)
        {
            // HashSet.Add returns false for a key already seen. The same problem reported under a
            // different context label counts as a new key, so one startup can log the same issue
            // twice, once per validation pass.
            if (_connectionWarningCache.Add(cacheKey))
            {
                LogWarning(message);
            }
        }

        /// <summary>
        /// What to do when service will start
        /// </summary>
        public void StartOnEnabled()
        {
            // The local settings are validated before anything touches the database, so format
            // warnings appear even if a later step throws.
            ValidateConnectionStrings("Local configuration");

            // True only when running under the Windows service host and only until one startup has
            // completed. A failed startup leaves the flag false, so the next attempt logs through
            // LogInformation again.
            var logSetupStepsAsInfo = _openWindowsServiceHost && !_startupDatabaseLogged;

            LogStartupStep("Verify BizTalk Version", logSetupStepsAsInfo);
            // This throws InvalidOperationException if the management connection string cannot be
            // parsed. That aborts the rest of StartOnEnabled and leaves _startupDatabaseLogged
            // unchanged.
            VerifyBizTalkVersion();

            LogStartupStep("Init Database", logSetupStepsAsInfo);
            // Must come before StartWorkerThreads, because the spool and metrics work items
            // receive _metricsManager by ref and InitDatabase is where it is assigned.
            InitDatabase();

            // Runs the same checks again after InitDatabase under a label naming the active mode.
            // A problem already reported under "Local configuration" is reported once more under
            // this second context.
            ValidateConnectionStrings(_useHighAvailability ? "High availability configuration" : "Active configuration");

            LogInformation("Init HealthCheckHelper static configuration");
            // The health check helper gets its static configuration before the source manager
            // initializes and before any health check work item is created.
            HealthCheckHelper.Initialize(_settings);

            LogInformation("Init sourceManager");
            _sourceManager.Init();

            // Preloading happens only when the settings are the extended type and both the
            // assemblies health check and its cumulative update check are switched on.
            if (_settings is ExtendedServiceSettings extendedSettingsForPreload
                && extendedSettingsForPreload.HealthCheckConfiguration.Assemblies.Enabled
                && extendedSettingsForPreload.HealthCheckConfiguration.Assemblies.CheckCumulativeUpdates)
            {
                LogInformation("Preload cumulative updates inventory");

                // AssemblyHelper takes the settings by ref, so a local IServiceSettings variable
                // is needed to pass the extended settings through that parameter.
                var settingsForHelper = extendedSettingsForPreload as IServiceSettings;
                var assemblyHelper = new AssemblyHelper(ref settingsForHelper, _sourceManager);
                assemblyHelper.PreloadCumulativeUpdateInventory();
            }

            LogInformation("Start worker threads");
            // Each start creates new work item instances. StopOnEnabled has to remove the previous
            // ones first, or the controller would hold duplicates.
            StartWorkerThreads();

            if (logSetupStepsAsInfo)
            {
                _startupDatabaseLogged = true;
            }
        }

        /// <summary>
        /// What to do when service will stop
        /// </summary>
        public void StopOnEnabled()
        {
            // The filter compares exact types, so only an item whose runtime type is AgentWorkItem
            // survives. ToList takes a snapshot, so removing items later does not alter the
            // sequence being looped over.
            var wis = workItemController.GetWorkItems().Where(w => w.GetType() != typeof(AgentWorkItem)).ToList();
            foreach (var wi in wis)
            {
                if (_settings.EnableDebugOutput) LogDebug("Stopping workItem");
                // Every item is told to stop before any wait begins, so the items wind down in
                // parallel rather than one after another.
                wi.Stop();
            }

            //Wait until all work items are stopped.
            foreach (var wi in wis)
            {
                // Polls every 10 ms with no timeout. If an item never reports IsStopped,
                // StopOnEnabled never returns.
                do
                {
                    Thread.Sleep(10);
                } while (!wi.IsStopped);
            }

            //Remove all work items expect AgentWorkItem
            foreach (var wi in wis)
            {
                // Items are removed only after all of them have stopped, so none is taken out of
                // the controller while still running.
                workItemController.RemoveWorkItem(wi);
            }
        }

        /// <summary>
        /// Verifies and updates the database if it does not exist.
        /// </summary>
        private void InitDatabase()
        {
            // The metrics manager is always constructed, even when no database is used, so the
            // work items created later never get a null reference. Init is called only in the
            // database branch below.
            _metricsManager = new MetricsManager(ref _settings);

            // The agent database is used when high availability is on or UseMonitorAgentDatabase
            // is set. High availability implies database use, whatever the other flag says.
            if (_useHighAvailability || ((ExtendedServiceSettings)_settings).UseMonitorAgentDatabase)
            {
                // The installer runs only under the Windows service host. Any failure, including a
                // missing executable making Process.Start throw, is logged, and startup continues.
                if (_openWindowsServiceHost)
                {
                    try
                    {
                        Log("Checking if there is a need to update the database for the Monitoring Agent", LogLevel.Information);

                        // The installer executable is looked up in the same folder as the running
                        // agent assembly.
                        var exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                            "Gallerel.Installer.MonitoringAgent.BizTalkDatabase.exe");

                        var result = ExecuteExe(exePath);
                        // The logged text is the combined command line, output, errors and exit
                        // code that ExecuteExe returns.
                        Log(result, LogLevel.Information);
                    }
                    catch (Exception exception)
                    {
                        LogError("Could not check or update the database for the Monitoring Agent ", exception);
                    }
                }

                if (_useHighAvailability)
                {
                    Log("Initializing High Availability Manager", LogLevel.Information);

                    var highAvailabilityManager = new HighAvailabilityManager(ref _settings);
                    // Runs after the database update attempt and before metrics persistence
                    // starts.
                    highAvailabilityManager.Init();
                }

                Log("Initializing Metrics Manager for database persistence", LogLevel.Information);
                _metricsManager.Init();
                // Only on this path does ServiceApi receive a metrics manager. Without database
                // use it keeps whatever it had before.
                _serviceApi.SetMetricsManager(_metricsManager);
            }
        }

        /// <summary>
        /// Intervals in seconds: base info 15, hosts 15, health check 300, spool 30, assemblies
        /// 600, performance counters 15, metrics 15, database cleanup 30 and tracking 300.
        /// TimeHelper turns each into milliseconds, so 300 becomes 300000.
        /// </summary>
        private void StartWorkerThreads()
        {
            //Work Items

            var caInfoWorkItem = new BizTalkBaseWorkItem(ref _sourceManager, TimeHelper.SecondsToMilliseconds(15), _currentUser, ref _settings);
            // The first six items are added with true as the second argument, and the last three
            // (metrics, cleanup, tracking) with false.
            workItemController.AddWorkItem(caInfoWorkItem, true);

            var hostWorkItem = new BizTalkHostWorkItem(ref _sourceManager, TimeHelper.SecondsToMilliseconds(15), _currentUser, ref _settings);
            workItemController.AddWorkItem(hostWorkItem, true);

            var healthCheckWorkItem = new BizTalkHealthCheckWorkItem(ref _sourceManager, TimeHelper.SecondsToMilliseconds(300), _currentUser, ref _settings);
            workItemController.AddWorkItem(healthCheckWorkItem, true);

            var spoolWorkItem = new BizTalkSpoolDataTrackingWorkItem(ref _sourceManager, ref _metricsManager, TimeHelper.SecondsToMilliseconds(30), _currentUser, ref _settings);
            workItemController.AddWorkItem(spoolWorkItem, true);

            var assembliesWorkItem = new BizTalkAssembliesCheckWorkItem(ref _sourceManager, TimeHelper.SecondsToMilliseconds(600), _currentUser, ref _settings);
            workItemController.AddWorkItem(assembliesWorkItem, true);

            //Performance Counters
            var perfCounter = new BizTalkPerformanceCountersWorkerItem(ref _sourceManager, TimeHelper.SecondsToMilliseconds(15), _currentUser, ref _settings, _sourceManager._performanceCountersMetrics);
            workItemController.AddWorkItem(perfCounter, true);

            //Metrics Work Items
            var metricWorkItem = new MetricsWorkerItem(ref _sourceManager, ref _metricsManager, TimeHelper.SecondsToMilliseconds(15), _currentUser, ref _settings);
            workItemController.AddWorkItem(metricWorkItem, false);

            //Database Cleanup Work Item
            var databaseCleanupWorkItem = new DatabaseCleanupWorkerItem(TimeHelper.SecondsToMilliseconds(30), _currentUser, ref _settings);
            workItemController.AddWorkItem(databaseCleanupWorkItem, false);

            var trackingWorkItem = new BizTalkTrackingWorkItem(ref _sourceManager, TimeHelper.SecondsToMilliseconds(300), _currentUser, ref _settings);
            workItemController.AddWorkItem(trackingWorkItem, false);

            // StartAll was already called in the constructor. This second call covers the items
            // just added, while the AgentWorkItem is already running.
            workItemController.StartAll();
        }

        /// <summary>
        /// Executes the exe.
        /// </summary>
        /// <param name="pathToFile">The path to file.</param>
        /// <returns></returns>
        public static string ExecuteExe(string pathToFile)
        {
            // The installer is always started with this single fixed argument.
            const string arguments = "/autoupdate=true";
            // The quoted command line is used only for tracing and as the first line of the
            // result. The process itself gets the unquoted path and the arguments separately.
            var start = "\"" + pathToFile + "\" " + arguments;

            Trace.TraceInformation(start);

            var sb = new StringBuilder();
            sb.AppendLine(start);
            // Disposing the Process releases its handle and stream resources once the output has
            // been collected.
            using (var process = new Process())
            {
                process.StartInfo.FileName = pathToFile;
                process.StartInfo.Arguments = arguments;
                // Redirecting either stream requires UseShellExecute to be false, which is set two
                // lines below.
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.EnableRaisingEvents = true;
                // Process.Start throws if the file is missing or cannot be started. The exception
                // reaches the caller because nothing here catches it.
                process.Start();

                // Standard error is read on a separate task while standard output is read here, so
                // neither pipe can fill and block the child; standard output still comes first,
                // and WaitForExit runs only after both streams are closed. The returned text starts
                // with the command line and ends with the exit code.
                Thread.Sleep(500);
                System.Threading.Tasks.Task<string> errorTask = System.Threading.Tasks.Task.Run(() =>
                {
                    var errors = new StringBuilder();
                    // ReadLine strips the line endings and AppendLine adds them back, so each
                    // error line ends with a newline in the result.
                    while (!process.StandardError.EndOfStream)
                    {
                        errors.AppendLine(process.StandardError.ReadLine());
                    }
                    return errors.ToString();
                });

                while (!process.StandardOutput.EndOfStream)
                {
                    sb.AppendLine(process.StandardOutput.ReadLine());
                }

                // Result blocks until the error task has read standard error to its end.
                sb.Append(errorTask.Result);

                process.WaitForExit();

                // WaitForExit without a timeout has already returned, so the exit code is
                // available here. For example, exit code 0 appends "Exit code: 0" with no trailing
                // newline.
                if (process.HasExited)
                    sb.Append(string.Format("Exit code: {0}", process.ExitCode));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Verifies the current version of BizTalk.
        /// </summary>
        public void VerifyBizTalkVersion()
        {
            // Assembly load failures are logged inside VerifyBizTalkDllVersions. A failed
            // ExplorerOM lookup gives version 0.0 here rather than an exception.
            var version = VerifyBizTalkDllVersions();

            LogDebug($"BizTalk DLL version: {version}");

            Version bizTalkManagementDbVersion;
            string assemblyLocations;
            try
            {
                // The builder is used only to parse the connection string and pull out the catalog
                // and server for a debug message. No connection is opened here.
                var sqlBuilder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

                assemblyLocations = $"database {sqlBuilder.InitialCatalog} on server {sqlBuilder.DataSource}";
            }
            catch (Exception exception)
            {
                // A malformed connection string makes the builder throw. It is rethrown as
                // InvalidOperationException, which stops StartOnEnabled.
                throw new InvalidOperationException($"Invalid connection string; change it in the configuration file!", exception);
            }

            try
            {
                var appSettings = new Dictionary<int, Gallerel.Libraries.Contracts.DataContracts.Application>();
                // SqlConnector takes an application dictionary by ref. An empty one is enough
                // because only the version query is made.
                var sqlConnector = new SqlConnector(ref _settings, ref appSettings);

                // The database version is used only for the debug line below. Any failure,
                // including a failed connection, is logged as a warning and startup continues.
                bizTalkManagementDbVersion = sqlConnector.BizTalkVersion();

                if (_settings.EnableDebugOutput) LogDebug($"BizTalk Management DB, file version : {bizTalkManagementDbVersion}, AssemblyLocations: {assemblyLocations}");
            }
            catch
            {
                LogWarning("Could not load BizTalk database version. ");
            }

            // Set internal agent Resource
            _sourceManager.AgentResource = new Resource
            {
                ApplicationId = int.MaxValue,
                Name = "Monitoring Agent for Microsoft BizTalk Server",
                CategoryId = BizTalkCategories.GallerelAgent
            };
        }

        /// <summary>
        /// Verifies the current version of BizTalk DLLs
        /// </summary>
        private Version VerifyBizTalkDllVersions()
        {
            // A default Version is 0.0. It is what gets returned when ExplorerOM cannot be loaded.
            var bizTalkVersion = new Version();

            try
            {
                // A missing BizTalk assembly can surface when the method that refers to its types
                // is compiled. The exception then appears at this call rather than inside the
                // callee, so each call is wrapped separately and one failing library does not stop
                // the other checks.
                bizTalkVersion = GetBizTalkExplorerOMVersion();
            }
            catch
            {
                LogError("Could not load Microsoft.BizTalk.ExplorerOM.dll, make sure that the BizTalk console is installed on the server!");
            }

            try
            {
                // Failures inside TryGetVersionOfAssembly are logged there as warnings. This outer
                // catch handles only failures raised before that method runs, and logs them as
                // errors.
                TestAndWarnBizTalkOperationsVersion();
            }
            catch (Exception)
            {
                LogError("Could not load Microsoft.BizTalk.Operations.dll, make sure that the BizTalk console is installed on the server!");
            }

            try
            {
                TestAndWarnBizTalkPipelineVersion();
            }
            catch (Exception)
            {
                LogError("Could not load Microsoft.BizTalk.Pipeline.dll, make sure that the BizTalk console is installed on the server!");
            }

            return bizTalkVersion;
        }

        /// <summary>
        /// Verifies the version of the BizTalkExplorerOM DLL file.
        /// </summary>
        internal Version GetBizTalkExplorerOMVersion()
        {
            // Use Info from "Microsoft.BizTalk.Explorer.OM.dll"
            var version = GetVersionOfAssembly(@"Microsoft.BizTalk.ExplorerOM", typeof(BtsAssembly));

            // Logged only when DebugFlag.DebugMode is on, even though the value is returned
            // regardless.
            LogDebug($"Microsoft.BizTalk.ExplorerOM version: {version}");

            return version;
        }

        private void TestAndWarnBizTalkPipelineVersion()
        {
            // The version is used only for a debug message, so on failure this method just leaves
            // the warning written by TryGetVersionOfAssembly.
            if (TryGetVersionOfAssembly(@"Microsoft.BizTalk.Pipeline", typeof(Microsoft.BizTalk.PipelineOM.PipelineManager), out var version))
            {
                LogDebug($"Microsoft.BizTalk.Pipeline version: {version}");
            }
        }

        private void TestAndWarnBizTalkOperationsVersion()
        {
            if (TryGetVersionOfAssembly(@"Microsoft.BizTalk.Operations", typeof(Microsoft.BizTalk.Operations.BizTalkOperations), out var version))
            {
                LogDebug($"Microsoft.BizTalk.Operations version: {version}");
            }
        }

        /// <summary>
        /// Turns any exception from GetVersionOfAssembly into a logged warning, a 0.0 version and a
        /// false result.
        /// </summary>
        private bool TryGetVersionOfAssembly(string name, Type type, out Version version)
        {
            try
            {
                version = GetVersionOfAssembly(name, type);
                return true;
            }
            catch (Exception e)
            {
                version = new Version();
                LogWarning($"Could not load {name}.dll", e);
                return false;
            }
        }

        private Version GetVersionOfAssembly(string name, Type type)
        {
            // Looks up the assembly that defines the given type. The name argument is used only
            // for log text.
            var assembly = Assembly.GetAssembly(type);
            // Taking element [0] throws IndexOutOfRangeException when the assembly has no file
            // version attribute, and likewise for the product attribute on the next line.
            var assemblyInformationalVersion = (AssemblyFileVersionAttribute)assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true)[0];
            var assemblyProduct = (AssemblyProductAttribute)assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true)[0];

            if (_settings.EnableDebugOutput) LogDebug(name + ", file version : " + assemblyInformationalVersion.Version + ", product : " + assemblyProduct.Product + ", AssemblyLocations: " + assembly.CodeBase);

            return new Version(assemblyInformationalVersion.Version);
        }

        /// <summary>
        /// Stops the WebService API Host.
        /// </summary>
        public new void Stop()
        {
            if (_webServiceHost != null)
            {
                // Closing the host first stops API calls before the work items are stopped.
                // Setting the field to null keeps a second Stop from closing it again.
                _webServiceHost.Close();
                _webServiceHost = null;
            }

            // Unlike StopOnEnabled, this stops every work item including the AgentWorkItem, and
            // removes none of them.
            workItemController.StopAll();
        }

        /// <summary>
        /// Refresh settings model to latest version.
        /// </summary>
        /// <param name="settingsModel"></param>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // Each step matches one exact version and moves it to the next, so the steps must stay
            // in ascending order. For example, "1.0" becomes "1.2", then "1.3", then "1.4" with
            // PipelineWarnForMissingTracking set, and so on down to "3.6". A version that no step
            // matches skips every step and only gets the default filling below.
            if (Strings.Compare(settingsModel.Version, "1.0") || Strings.Compare(settingsModel.Version, "1.1"))
            {
                settingsModel.Version = "1.2";
            }

            if (Strings.Compare(settingsModel.Version, "1.2"))
            {
                settingsModel.Version = "1.3";
            }

            if (Strings.Compare(settingsModel.Version, "1.3"))
            {
                settingsModel.Version = "1.4";
                settingsModel.PipelineWarnForMissingTracking = true;
            }

            if (Strings.Compare(settingsModel.Version, "1.3"))
            {
                settingsModel.Version = "1.4";
                settingsModel.PipelineWarnForMissingTracking = true;
            }

            if (Strings.Compare(settingsModel.Version, "1.4"))
            {
                settingsModel.Version = "1.5";
            }

            if (Strings.Compare(settingsModel.Version, "1.5"))
            {
                settingsModel.Version = "1.6";
                // Upgrading from 1.5 sets the culture to "sv-SE" and keeps suspended history for
                // 365 days, overwriting any values already present.
                settingsModel.CultureInfo = "sv-SE";
                settingsModel.DaysToKeepSuspendedHistory = 365;
            }

            if (Strings.Compare(settingsModel.Version, "1.6"))
            {
                settingsModel.PipelineWarnForFullTracking = true;
                settingsModel.Version = "1.7";
            }

            if (Strings.Compare(settingsModel.Version, "1.7"))
            {
                settingsModel.Version = "2.0";
            }

            if (Strings.Compare(settingsModel.Version, "2.0"))
            {
                settingsModel.Version = "2.1";
            }

            if (Strings.Compare(settingsModel.Version, "2.1"))
            {
                settingsModel.Version = "2.2";
            }

            if (Strings.Compare(settingsModel.Version, "2.2"))
            {
                settingsModel.Version = "2.3";
            }

            if (Strings.Compare(settingsModel.Version, "2.3"))
            {
                settingsModel.Version = "2.4";
            }

            if (Strings.Compare(settingsModel.Version, "2.4"))
            {
                settingsModel.Version = "2.5";
            }

            if (Strings.Compare(settingsModel.Version, "2.5"))
            {
                // Only the 2.5 step reads the raw settings file from disk, because it needs the
                // JSON key "Enable", which the model itself does not carry. Parse throws if the
                // file content is not valid JSON.
                var json = Newtonsoft.Json.Linq.JObject.Parse(ServiceApi.ReadFromSettingsFileFromDisk());

                // The old value is copied only when the whole path exists and holds a JSON
                // boolean. Otherwise Assemblies.Enabled keeps its current value.
                if (json["HealthCheckConfiguration"] != null && json["HealthCheckConfiguration"]["Assemblies"] != null && json["HealthCheckConfiguration"]["Assemblies"]["Enable"] != null && json["HealthCheckConfiguration"]["Assemblies"]["Enable"].Type == Newtonsoft.Json.Linq.JTokenType.Boolean)
                {
                    settingsModel.HealthCheckConfiguration.Assemblies.Enabled = (bool)json["HealthCheckConfiguration"]["Assemblies"]["Enable"];
                }

                settingsModel.Enabled = true;
                settingsModel.Version = "2.6";
            }

            if (Strings.Compare(settingsModel.Version, "2.6"))
            {
                // This step and the 2.5 step run before the default filling below, so they expect
                // HealthCheckConfiguration, Assemblies and every filter list to be present
                // already.
                foreach (var item in settingsModel.HealthCheckConfiguration.Assemblies.AssemblyFilters)
                {
                    item.Enabled = true;
                }

                foreach (var item in settingsModel.ApplicationFilters)
                {
                    item.Enabled = true;
                }

                foreach (var item in settingsModel.ResourceFilters)
                {
                    item.Enabled = true;
                }

                settingsModel.Version = "2.7";
            }

            if (Strings.Compare(settingsModel.Version, "2.7"))
            {
                // After this step the source connection encrypts without trusting the server
                // certificate, while the target connection encrypts and trusts it.
                settingsModel.SourceEncryptConnection = true;
                settingsModel.SourceTrustServerCertificate = false;

                settingsModel.TargetEncryptConnection = true;
                settingsModel.TargetTrustServerCertificate = true;

                settingsModel.Version = "2.8";
            }

            if (Strings.Compare(settingsModel.Version, "2.8"))
            {
                settingsModel.DaysToKeepAudits = 90;

                // Auditing is switched on only when the agent database is used and the agent is
                // enabled. Otherwise AuditIsEnabled keeps its current value.
                if (settingsModel.UseMonitorAgentDatabase && settingsModel.Enabled)
                {
                    settingsModel.AuditIsEnabled = true;
                }

                settingsModel.Version = "2.9";
            }

            // Runs on every call, whatever the version. It guarantees that the health check
            // sections, threshold objects and their lists are non-null before the 2.9 and later
            // steps touch them.
            if (settingsModel.HealthCheckConfiguration == null)
            {
                // The two suspended-message visibility flags are set to true only when the whole
                // health check configuration was missing.
                settingsModel.SuspendedMessagesBodyVisibility = true;
                settingsModel.SuspendedMessagesContextVisibility = true;

                settingsModel.HealthCheckConfiguration = new HealthCheckConfiguration();
            }

            if (settingsModel.HealthCheckConfiguration.Assemblies == null)
            {
                settingsModel.HealthCheckConfiguration.Assemblies = HealthCheckConfiguration.DefaultSettingsAssemblies;
            }

            if (settingsModel.HealthCheckConfiguration.OrphanedInstances == null)
            {
                settingsModel.HealthCheckConfiguration.OrphanedInstances = HealthCheckConfiguration.DefaultSettingsCountThreshold;
            }

            if (settingsModel.HealthCheckConfiguration.MessagesWithNegativeRefCount == null)
            {
                settingsModel.HealthCheckConfiguration.MessagesWithNegativeRefCount = HealthCheckConfiguration.DefaultSettingsCountThreshold;
            }

            if (settingsModel.HealthCheckConfiguration.MessagesWithoutRefCount == null)
            {
                settingsModel.HealthCheckConfiguration.MessagesWithoutRefCount = HealthCheckConfiguration.DefaultSettingsCountThreshold;
            }

            if (settingsModel.HealthCheckConfiguration.ThrottlingLimit == null)
            {
                settingsModel.HealthCheckConfiguration.ThrottlingLimit = HealthCheckConfiguration.DefaultSettingsThrottlingLimit;
            }

            if (settingsModel.HealthCheckConfiguration.Spool == null)
            {
                settingsModel.HealthCheckConfiguration.Spool = HealthCheckConfiguration.DefaultSettingsSpool;
            }
            if (settingsModel.HealthCheckConfiguration.TrackingData == null)
            {
                settingsModel.HealthCheckConfiguration.TrackingData = HealthCheckConfiguration.DefaultSettingsTrackingData;
            }

            // An existing SqlAgentJobs section keeps its values and only gets an empty override
            // list if it had none.
            if (settingsModel.HealthCheckConfiguration.SqlAgentJobs == null)
            {
                settingsModel.HealthCheckConfiguration.SqlAgentJobs = HealthCheckConfiguration.DefaultSettingsSqlAgentJobs;
            }
            else if (settingsModel.HealthCheckConfiguration.SqlAgentJobs.Overrides == null)
            {
                settingsModel.HealthCheckConfiguration.SqlAgentJobs.Overrides = new List<SqlAgentJobOverride>();
            }

            if (settingsModel.HealthCheckConfiguration.Sso == null)
            {
                settingsModel.HealthCheckConfiguration.Sso = HealthCheckConfiguration.DefaultSettingsSso;
            }

            if (settingsModel.ActiveInstancesThreshold == null)
            {
                settingsModel.ActiveInstancesThreshold = ActiveInstancesThreshold.DefaultSettings;
            }

            if (settingsModel.ActiveInstancesThreshold.SpecificActiveInstancesThreshold == null)
            {
                settingsModel.ActiveInstancesThreshold.SpecificActiveInstancesThreshold = new List<SpecificInstancesThreshold>();
            }

            if (settingsModel.DehydratedInstancesThreshold == null)
            {
                settingsModel.DehydratedInstancesThreshold = DehydratedInstancesThreshold.DefaultSettings;
            }

            if (settingsModel.DehydratedInstancesThreshold.SpecificDehydratedInstancesThreshold == null)
            {
                settingsModel.DehydratedInstancesThreshold.SpecificDehydratedInstancesThreshold = new List<SpecificInstancesThreshold>();
            }

            if (settingsModel.RetryingInstancesThreshold == null)
            {
                settingsModel.RetryingInstancesThreshold = RetryingInstancesThreshold.DefaultSettings;
            }

            if (settingsModel.RetryingInstancesThreshold.SpecificRetryingInstancesThreshold == null)
            {
                settingsModel.RetryingInstancesThreshold.SpecificRetryingInstancesThreshold = new List<SpecificInstancesThreshold>();
            }

            if (settingsModel.ReadyToRunInstancesThreshold == null)
            {
                settingsModel.ReadyToRunInstancesThreshold = ReadyToRunInstancesThreshold.DefaultSettings;
            }

            if (settingsModel.ReadyToRunInstancesThreshold.SpecificReadyToRunInstancesThreshold == null)
            {
                settingsModel.ReadyToRunInstancesThreshold.SpecificReadyToRunInstancesThreshold = new List<SpecificInstancesThreshold>();
            }

            if (settingsModel.ScheduledInstancesThreshold == null)
            {
                settingsModel.ScheduledInstancesThreshold = ScheduledInstancesThreshold.DefaultSettings;
            }

            if (settingsModel.ScheduledInstancesThreshold.SpecificScheduledInstancesThreshold == null)
            {
                settingsModel.ScheduledInstancesThreshold.SpecificScheduledInstancesThreshold = new List<SpecificInstancesThreshold>();
            }

            if (settingsModel.SuspendedInstancesThreshold == null)
            {
                settingsModel.SuspendedInstancesThreshold = SuspendedInstancesThreshold.DefaultSettings;
            }

            if (settingsModel.SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold == null)
            {
                settingsModel.SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold = new List<SpecificSuspendedInstancesThreshold>();
            }

            // Runs after the suspended threshold list is guaranteed non-null, so every entry ends
            // up with a non-null per-service list.
            foreach (var specific in settingsModel.SuspendedInstancesThreshold.SpecificSuspendedInstancesThreshold)
            {
                if (specific.SpecificServicesThreshold == null)
                {
                    specific.SpecificServicesThreshold = new List<SpecificSuspendedInstancesByServiceThreshold>();
                }
            }

            if (Strings.Compare(settingsModel.Version, "2.9"))
            {
                settingsModel.CSVDelimiter = ";";
                settingsModel.Version = "3.0";
            }

            if (Strings.Compare(settingsModel.Version, "3.0"))
            {
                // This replaces any Tracking object already present with a fresh default, whereas
                // the 3.2 step below keeps existing tracking and only fills its gaps.
                InitializeTrackingSettings(settingsModel);

                settingsModel.Version = "3.1";
            }

            if (Strings.Compare(settingsModel.Version, "3.1"))
            {
                // Safe without null checks because the default filling above has already created
                // every threshold object.
                settingsModel.SuspendedInstancesThreshold.Enabled = true;
                settingsModel.ActiveInstancesThreshold.Enabled = true;
                settingsModel.DehydratedInstancesThreshold.Enabled = true;
                settingsModel.ReadyToRunInstancesThreshold.Enabled = true;
                settingsModel.RetryingInstancesThreshold.Enabled = true;
                settingsModel.ScheduledInstancesThreshold.Enabled = true;

                settingsModel.Version = "3.2";
            }

            if (Strings.Compare(settingsModel.Version, "3.2"))
            {
                // A model that reached 3.2 without Tracking gets the full default. Otherwise only
                // the missing port groups or null settings lists are filled in.
                if (settingsModel.Tracking == null)
                {
                    InitializeTrackingSettings(settingsModel);
                }
                else
                {
                    InitializeOneWayReceivePorts(settingsModel.Tracking);
                    InitializeTwoWayReceivePorts(settingsModel.Tracking);
                    InitializeOneWaySendPorts(settingsModel.Tracking);
                    InitializeTwoWaySendPorts(settingsModel.Tracking);
                }

                settingsModel.Version = "3.3";
            }

            if (Strings.Compare(settingsModel.Version, "3.3"))
            {
                if (settingsModel.HealthCheckConfiguration.SqlAgentJobs == null)
                {
                    settingsModel.HealthCheckConfiguration.SqlAgentJobs = HealthCheckConfiguration.DefaultSettingsSqlAgentJobs;
                }

                if (settingsModel.HealthCheckConfiguration.Sso == null)
                {
                    settingsModel.HealthCheckConfiguration.Sso = HealthCheckConfiguration.DefaultSettingsSso;
                }

                settingsModel.Version = "3.4";
            }

            if (Strings.Compare(settingsModel.Version, "3.4"))
            {
                // Assemblies is non-null here thanks to the default filling, so setting
                // CheckCumulativeUpdates cannot dereference null.
                settingsModel.HealthCheckConfiguration.Assemblies.CheckCumulativeUpdates = true;

                settingsModel.Version = "3.5";
            }

            if (Strings.Compare(settingsModel.Version, "3.5"))
            {
                if (settingsModel.HealthCheckConfiguration.SqlAgentJobs == null)
                {
                    settingsModel.HealthCheckConfiguration.SqlAgentJobs = HealthCheckConfiguration.DefaultSettingsSqlAgentJobs;
                }

                if (settingsModel.HealthCheckConfiguration.SqlAgentJobs.Overrides == null)
                {
                    settingsModel.HealthCheckConfiguration.SqlAgentJobs.Overrides = new List<SqlAgentJobOverride>();
                }

                if (settingsModel.HealthCheckConfiguration.Sso == null)
                {
                    settingsModel.HealthCheckConfiguration.Sso = HealthCheckConfiguration.DefaultSettingsSso;
                }

                settingsModel.Version = "3.6";
            }

            // Sets the process-wide flag that LogDebug reads, so the Debug setting takes effect on
            // every refresh whatever the version.
            DebugFlag.DebugMode = settingsModel.Debug;

            return settingsModel;
        }

        /// <summary>
        /// A missing group is created disabled with an empty list. An existing group keeps its
        /// Enabled value and entries and only gets a list if its own was null. The three methods
        /// below follow the same rule for the other port groups.
        /// </summary>
        private static void InitializeOneWayReceivePorts(Tracking tracking)
        {
            if (tracking.OneWayReceivePorts == null)
            {
                tracking.OneWayReceivePorts = new OneWayReceivePorts
                {
                    Enabled = false,
                    Settings = new List<OneWayReceivePortTrackingsSetting>()
                };
            }
            else
            {
                if (tracking.OneWayReceivePorts.Settings == null)
                {
                    tracking.OneWayReceivePorts.Settings = new List<OneWayReceivePortTrackingsSetting>();
                }
            }
        }

        private static void InitializeTwoWayReceivePorts(Tracking tracking)
        {
            if (tracking.TwoWayReceivePorts == null)
            {
                tracking.TwoWayReceivePorts = new TwoWayReceivePorts
                {
                    Enabled = false,
                    Settings = new List<TwoWayReceivePortTrackingsSetting>()
                };
            }
            else
            {
                if (tracking.TwoWayReceivePorts.Settings == null)
                {
                    tracking.TwoWayReceivePorts.Settings = new List<TwoWayReceivePortTrackingsSetting>();
                }
            }
        }

        private static void InitializeOneWaySendPorts(Tracking tracking)
        {
            if (tracking.OneWaySendPorts == null)
            {
                tracking.OneWaySendPorts = new OneWaySendPorts
                {
                    Enabled = false,
                    Settings = new List<OneWaySendPortTrackingsSetting>()
                };
            }
            else
            {
                if (tracking.OneWaySendPorts.Settings == null)
                {
                    tracking.OneWaySendPorts.Settings = new List<OneWaySendPortTrackingsSetting>();
                }
            }
        }

        private static void InitializeTwoWaySendPorts(Tracking tracking)
        {
            if (tracking.TwoWaySendPorts == null)
            {
                tracking.TwoWaySendPorts = new TwoWaySendPorts
                {
                    Enabled = false,
                    Settings = new List<TwoWayReceivePortTrackingsSetting>()
                };
            }
            else
            {
                if (tracking.TwoWaySendPorts.Settings == null)
                {
                    tracking.TwoWaySendPorts.Settings = new List<TwoWayReceivePortTrackingsSetting>();
                }
            }
        }

        /// <summary>
        /// Always builds a new Tracking with orchestration tracking not disabled and all four port
        /// groups disabled and empty. Any earlier Tracking content is discarded.
        /// </summary>
        private static void InitializeTrackingSettings(SettingsModel settingsModel)
        {
            settingsModel.Tracking = new Tracking
            {
                DisableOrchestrationTracking = false,

                OneWayReceivePorts = new OneWayReceivePorts
                {
                    Enabled = false,
                    Settings = new List<OneWayReceivePortTrackingsSetting>()
                },

                TwoWayReceivePorts = new TwoWayReceivePorts
                {
                    Enabled = false,
                    Settings = new List<TwoWayReceivePortTrackingsSetting>()
                },

                OneWaySendPorts = new OneWaySendPorts
                {
                    Enabled = false,
                    Settings = new List<OneWaySendPortTrackingsSetting>()
                },

                TwoWaySendPorts = new TwoWaySendPorts
                {
                    Enabled = false,
                    Settings = new List<TwoWayReceivePortTrackingsSetting>()
                },
            };
        }
    }
}
