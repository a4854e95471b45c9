/*
 * Sets up the DataPower monitoring service. The constructor first runs the database installer
 * executable with an auto-update switch. If that throws, it logs the error and returns without
 * creating any work items. Otherwise it reads the settings file and requires a distinct SNMP trap
 * port per appliance. It then registers a database cleanup work item and, for each appliance,
 * looks up or inserts its database row, registers and starts a request work item and creates an
 * SNMP connector. RefreshToLatestVersion upgrades an older settings model step by step and fills
 * in missing defaults. Stop shuts down the connectors, the web service host and the work items.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.DataPower.Connectors;
using Gallerel.MonitoringAgent.DataPower.DAL.Data;
using Gallerel.MonitoringAgent.DataPower.Helpers;
using Gallerel.MonitoringAgent.DataPower.Models;
using Gallerel.MonitoringAgent.DataPower.Models.Data;
using Gallerel.MonitoringAgent.DataPower.Models.Settings;
using Gallerel.MonitoringAgent.DataPower.WorkerItems;

namespace Gallerel.MonitoringAgent.DataPower
{
    /// <summary>
    /// workItemController, _settings, _currentUser and _webServiceHost are not declared here and
    /// come from the base service core.
    /// </summary>
    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Core");

        /// <summary>
        /// Used to monitor SNMP traps, one connector per appliance
        /// </summary>
        private readonly System.Collections.Generic.List<SnmpConnector> snmpConnectors = new System.Collections.Generic.List<SnmpConnector>();

	    /// <summary>
        /// Initializes a new instance of the <see cref="Core"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public Core(ref IServiceSettings settings) : base(typeof(Core), ref settings)
        {
            try
            {
                _log.Info("Check database");

                // The installer is looked up beside the running assembly, not in the process
                // working directory.
                var executingFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var output = ExecuteExe(Path.Combine(executingFolder, @"Gallerel.Installer.MonitoringAgent.DataPowerDatabase.exe"));
                _log.Info(output);
            }
            catch (Exception ex)
            {
                LogError("Could not check or update the Monitor Agent database", ex);
                // The constructor returns normally, so the object exists but holds no work items
                // or SNMP connectors, and StartAll is never reached.
                return;
            }

            // Throws InvalidCastException if the settings object is not an
            // ExtendedServiceSettings.
            var extendedSettings = (ExtendedServiceSettings)settings;

            // Start WorkItemController
            var webServiceInterval = TimeHelper.SecondsToMilliseconds(120);

            /*
             * Read Monitor Agent settingsmodel.json to get list of DataPowers to check
             */
            var settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
            // Compares the distinct trap ports with the appliance count. For example, ports 162,
            // 163 and 162 give 2 distinct against 3 appliances, so the exception is thrown before
            // any work item is added.
            var allCount = settingsModel.DataPowerSnmps.Select(dps => dps.TrapPort).Distinct().Count();
            if (settingsModel.DataPowerSnmps.Count != allCount)
                throw new Exception("Each data power MUST have their own SNMP port");

            // The cleanup item first fires after 20 seconds and then sets its own interval on each
            // run.
            var databaseCleanupWorkerItem = new DatabaseCleanupWorkerItem(TimeHelper.SecondsToMilliseconds(20), _currentUser, ref _settings);
            workItemController.AddWorkItem(databaseCleanupWorkerItem);

            // Post-incremented below, so the request items receive 0, 1, 2 and so on in settings
            // order.
            var count = 0;
            foreach (var dataPower in settingsModel.DataPowerSnmps)
            {
                var dataAccess = new DataPowerDataAccess(extendedSettings.MonitorAgentConnectionString);
                DbDataPower dpCallback = null;

                dpCallback = dataAccess.SelectByName(dataPower.Name);

                if (dpCallback != null)
                {
                    // Copies the stored id onto the settings object that the request work item and
                    // SNMP connector receive.
                    dataPower.DataPowerId = dpCallback.DataPowerId;
                }
                else
                {
                    // An appliance not yet in the database gets a row with an empty firmware
                    // version object and a fixed old timestamp at offset zero.
                    dataAccess.Insert(new DpStatusFirmwareVersion2(), dataPower.Name, new DateTimeOffset(new DateTime(1990, 1, 1), new TimeSpan(0, 0, 0)));
                }

                var requestWorkerItem = new RequestWorkerItem(dataPower, webServiceInterval, _currentUser, ref _settings, count++);
                workItemController.AddWorkItem(requestWorkerItem, true);
                requestWorkerItem.Start(true);

                // A connector is created for every appliance; all of them are kept and stopped in
                // Stop.
                snmpConnectors.Add(new SnmpConnector(dataPower, ref extendedSettings));
            }
            
            // Runs after every appliance has been registered, so the controller holds the cleanup
            // item and all request items when it starts.
            workItemController.StartAll();
        }

        /// <summary>
        /// Convert old versions of SettingsModel to the latest one
        /// </summary>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // The checks are not exclusive, so a 1.0 model passes through 1.1 and 1.2 to 1.3 in
            // one call. Only the 1.2 to 1.3 step changes data, setting notification retention to
            // 90 days.
            if (Strings.Compare(settingsModel.Version, "1.0", true))
            {
                settingsModel.Version = "1.1";
            }
            if (Strings.Compare(settingsModel.Version, "1.1", true))
            {
                settingsModel.Version = "1.2";
            }
            if (Strings.Compare(settingsModel.Version, "1.2", true))
            {
                settingsModel.Version = "1.3";
                settingsModel.DaysToKeepNotifications = 90;
            }

            // An empty list replaces a missing one so the loop below and the constructor's port
            // check can iterate it.
            if (settingsModel.DataPowerSnmps == null)
                settingsModel.DataPowerSnmps = new System.Collections.Generic.List<DataPowerSnmp>();

            foreach (var dataPowerSnmp in settingsModel.DataPowerSnmps)
            {
                // An unset port gets 162, the standard SNMP trap port, so two appliances both left
                // at 0 end up sharing 162.
                if (dataPowerSnmp.TrapPort == 0)
                    dataPowerSnmp.TrapPort = 162;

                if (dataPowerSnmp.HealthCheck == null)
                    dataPowerSnmp.HealthCheck = new DataPowerHealthCheck();

                if (dataPowerSnmp.HealthCheck.FreeMemory == null)
                {
                    // Free-space style limits count down: the error limit 5 sits below the warning
                    // limit 10, both as percentages.
                    dataPowerSnmp.HealthCheck.FreeMemory = new FreeLimit {EvaluationType = FreeEvaluationType.Percent, WarningLimit = 10, ErrorLimit = 5};
                }

                if (dataPowerSnmp.HealthCheck.SystemUsageLimit == null)
                {
                    // Usage limits count up, so here the error limit 90 is above the warning limit
                    // 80.
                    dataPowerSnmp.HealthCheck.SystemUsageLimit = new Limit {ErrorLimit = 90, WarningLimit = 80 };
                }

                if (dataPowerSnmp.HealthCheck.FreeSpaceEncrypted == null)
                {
                    dataPowerSnmp.HealthCheck.FreeSpaceEncrypted = new FreeLimit { EvaluationType = FreeEvaluationType.Percent, ErrorLimit = 5, WarningLimit = 10 };
                }

                if (dataPowerSnmp.HealthCheck.FreeSpaceInternal == null)
                {
                    dataPowerSnmp.HealthCheck.FreeSpaceInternal = new FreeLimit { EvaluationType = FreeEvaluationType.Percent, ErrorLimit = 5, WarningLimit = 10 };
                }

                if (dataPowerSnmp.HealthCheck.FreeSpaceTemporary == null)
                {
                    dataPowerSnmp.HealthCheck.FreeSpaceTemporary = new FreeLimit { EvaluationType = FreeEvaluationType.Percent, ErrorLimit = 5, WarningLimit = 10 };
                }

                // Missing rule objects and lists are created empty so later code can read them
                // without null checks.
                if (dataPowerSnmp.Service == null)
                {
                    dataPowerSnmp.Service = new DataPowerServiceRule();
                }
                if (dataPowerSnmp.NotificationRules == null)
                {
                    dataPowerSnmp.NotificationRules = new System.Collections.Generic.List<DataPowerNotificationRule>();
                }

                if (dataPowerSnmp.SpecificServices == null)
                {
                    dataPowerSnmp.SpecificServices = new System.Collections.Generic.List<DataPowerServiceRuleSpecific>();
                }
            }
            // The same instance is changed in place and returned.
            return settingsModel;
        }

        /// <summary>
        /// Runs the executable with the auto-update switch and returns one log text: the quoted
        /// command line, then standard output, then standard error, then the exit code.
        /// </summary>
        public static String ExecuteExe(String pathToFile)
        {
            var paramters = "/autoupdate=true";
            // Only used as the first line of the returned text; the process itself gets the file
            // name and arguments separately.
            var cmd = "\"" + pathToFile + "\" " + paramters;
            var output = cmd + Environment.NewLine;


            using (var proc = new Process())
            {
                proc.StartInfo.FileName = pathToFile;
                proc.StartInfo.Arguments = paramters;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.CreateNoWindow = true;
                // Redirecting standard output and error requires UseShellExecute to be false.
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardError = true;
                proc.EnableRaisingEvents = true;
                proc.Start();


                System.Threading.Thread.Sleep(500);

                // Standard error is read on a separate task while standard output is read here, so
                // neither pipe can fill and block the child.
                System.Threading.Tasks.Task<string> errorTask = System.Threading.Tasks.Task.Run(() =>
                {
                    var errors = string.Empty;
                    // Collects error lines until the child closes its error stream.
                    while (!proc.StandardError.EndOfStream)
                    {
                        var line = proc.StandardError.ReadLine();
                        errors += line + Environment.NewLine;
                    }
                    return errors;
                });

                while (!proc.StandardOutput.EndOfStream)
                {
                    var line = proc.StandardOutput.ReadLine();
                    output += line + Environment.NewLine;
                }
                // All error text still comes after the normal output.
                output += errorTask.Result;

                // Reached only after both streams have ended, then waits for the process to finish
                // so ExitCode can be read.
                proc.WaitForExit();
                if (proc.HasExited)
                {
                    // The exit code is appended without a trailing newline.
                    output += String.Format("Exit code: {0}", proc.ExitCode);
                }
            }

            return output;
        }

        /// <summary>
        /// Any custom stopping code goes here
        /// </summary>
        public void Stop()
        {
            // Connectors are stopped first, then the host is closed and cleared so a repeated call
            // skips it, then the work items are stopped.
            foreach (var snmpConnector in snmpConnectors)
                snmpConnector.Stop();

            if (_webServiceHost != null)
            {
                _webServiceHost.Close();
                _webServiceHost = null;
            }
            workItemController.StopAll();
        }
    }
}
