/*
 * Starts the DynamicsCRM monitoring agent and provides static helpers for its settings. The
 * constructor first runs a database installer executable that sits next to the assembly and logs
 * its output. It then builds one SourceManager from the settings and shares it by ref with a
 * cleanup work item, a request coordinator work item and the service api, before hosting that api.
 * If hosting fails, Stop closes the host and stops every work item the controller holds. The
 * static methods step a settings model's version forward and copy a model into
 * ExtendedServiceSettings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.DynamicsCRM.Models;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings;
using Gallerel.MonitoringAgent.DynamicsCRM.WorkerItems;

namespace Gallerel.MonitoringAgent.DynamicsCRM
{
    /// <summary>
    /// Core Class
    /// </summary>
    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        /// <summary>
        /// Assigned once in the constructor, after the settings file is verified, and passed by ref
        /// to both work items and to the ServiceApi.
        /// </summary>
        private readonly SourceManager _sourceManager;

        /// <summary>
        /// Introducing new parameters
        /// </summary>
        /// <param name="settings"></param>
        public Core(ref IServiceSettings settings) :
            base(typeof(Core), ref settings)
        {
            // The database check runs before any other setup; a failure is logged and rethrown, so
            // the constructor aborts before any work item is created or started.
            try
            {
                Log("Check database", LogLevel.Information);

                // Despite its name, this holds the directory of the executing assembly, and the
                // installer exe is expected in that same folder.
                string WINDOWS_COMMON_APPDATA = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The returned text holds the command line, the process's standard output and
                // error, and its exit code, all of which is logged as one entry.
                var cmdResult = ExecuteExe(Path.Combine(WINDOWS_COMMON_APPDATA, "Gallerel.Installer.MonitoringAgent.DynamicsCRMDatabase.exe"));
                Log(cmdResult, LogLevel.Information);
            }
            catch (Exception e)
            {
                LogError("Could not check or update the Monitor Agent database", e);
                throw;
            }

            LogInformation("Init");

            VerifyEnvironment();

            VerifyIfSettingsFileExists("SettingsFile");

            // Init is called straight after construction, before any work item or the api receives
            // the manager.
            _sourceManager = new SourceManager(ref _settings);
            _sourceManager.Init();

            // Request checks run every 300 seconds (five minutes) and database cleanup every 3600
            // seconds (one hour); both work items are given these intervals in milliseconds.
            double workItemCheckInitiateRequestsEverySeconds = 300D;
            var checkInitiateRequestsEveryMilliSeconds = TimeHelper.SecondsToMilliseconds(workItemCheckInitiateRequestsEverySeconds);

            double databaseCleanupEvery = 3600D;
            var databaseCleanupEveryMilliSeconds = TimeHelper.SecondsToMilliseconds(databaseCleanupEvery);

            var databaseCleanupWorkItem = new DatabaseCleanupWorkItem(ref _sourceManager, databaseCleanupEveryMilliSeconds, _currentUser, ref _settings);
            // Registering each work item with the controller lets StopAll in Stop reach it later.
            workItemController.AddWorkItem(databaseCleanupWorkItem, true);
            databaseCleanupWorkItem.Start(false);

            var requestCoordinatorWorkerItem = new RequestCoordinatorWorkerItem(ref _sourceManager, checkInitiateRequestsEveryMilliSeconds, _currentUser, ref _settings);
            workItemController.AddWorkItem(requestCoordinatorWorkerItem, true);
            requestCoordinatorWorkerItem.Start(true);

            // Start Service api
            try
            {
                // The coordinator work item is passed to the api by ref, so the api holds the same
                // instance that was just started.
                var serviceApi = new ServiceApi(ref _sourceManager, _version, ref _apiConnection, _currentUser, ref _settings, ref requestCoordinatorWorkerItem);
                StartWebServiceHost(typeof(ServiceApi), serviceApi);
            }
            catch (Exception e)
            {
                LogError("Could not start the service api", e);
                // A hosting failure is not rethrown; Stop shuts down the work items started above
                // and the constructor still returns.
                Stop();
            }
        }

        /// <summary>
        /// Stop all agents in controller, closes workItemController.
        /// </summary>
        public void Stop()
        {
            // The host can be null if it was never started or if Stop has already run.
            if (_webServiceHost != null)
            {
                // Close any open api
                if (_webServiceHost.State != System.ServiceModel.CommunicationState.Faulted &&
                    _webServiceHost.State != System.ServiceModel.CommunicationState.Closed &&
                    _webServiceHost.State != System.ServiceModel.CommunicationState.Closing)
                {
                    // Close is skipped on a faulted host, because WCF's Close throws in that
                    // state, and also on one that is already closed or closing.
                    _webServiceHost.Close();
                }
                // Clearing the field makes a second call to Stop skip the host and only call
                // StopAll again.
                _webServiceHost = null;
            }

            workItemController.StopAll();
        }

        /// <summary>
        /// Update version to latest for all settings that used previous json settings.
        /// </summary>
        /// <param name="settingsModel"></param>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            // Version 1.0 is the first json version of this product
            if (string.Compare(settingsModel.Version, "1.0") == 0)
            {
                // Each step tests the version written by the step before it, so a 1.0 model passes
                // through every step to 1.5 in one call, while a model already at 1.5 only gets
                // the null-list filling at the end.
                settingsModel.Version = "1.1";
            }

            // Created before the 1.1 step, because that step and every later one loop over this
            // list.
            if (settingsModel.DynamicCRMOnlines == null)
            {
                settingsModel.DynamicCRMOnlines = new System.Collections.Generic.List<Models.DynamicsCRMObject>();
            }

            // Version 1.1 is the first json version that stored the Organization URL for the Online
            // instance incorrectly. We should only store the base url for the instance
            // Example:
            // https://test.api.crm12.dynamics.com/XRMServices/2011/Organization.svc 
            // should only be  
            // https://test.api.crm12.dynamics.com
            if (string.Compare(settingsModel.Version, "1.1") == 0)
            {
                settingsModel.Version = "1.2";

                // The pattern matches the scheme and host up to dynamics.com; if a URI has several
                // matches the last one is kept, and a URI with no match is left unchanged.
                string pattern = @"(http[s]{0,1}:\/\/[a-z0-9\.]{0,}dynamics.com)";
                foreach (var dynamicCRM in settingsModel.DynamicCRMOnlines)
                {
                    foreach (Match m in Regex.Matches(dynamicCRM.OrganizationUri, pattern))
                    {
                        dynamicCRM.OrganizationUri = m.Value;
                    }
                }
            }

            // Version 1.2 is the first json version that stored the uses multiple new options
            if (string.Compare(settingsModel.Version, "1.2") == 0)
            {
                settingsModel.Version = "1.3";

                foreach (var dynamicCRM in settingsModel.DynamicCRMOnlines)
                {
                    // Entries migrated from 1.2 receive these defaults: failed workflows count as
                    // errors, while failed processing steps do not.
                    dynamicCRM.WorkflowOptions.ErrorFailedWorkflow = true;
                    dynamicCRM.WorkflowOptions.ErrorFailedProcessingStep = false;
                }
            }

            // Version 1.4 incorrect InactiveUser HistoryTime
            if (string.Compare(settingsModel.Version, "1.3") == 0)
            {
                settingsModel.Version = "1.4";

                foreach (var dynamicCRM in settingsModel.DynamicCRMOnlines)
                {
                    // Every entry is reset to 14 days, which replaces any value it held before.
                    dynamicCRM.InactiveUserOptions.HistoryTimeSpan = new TimeSpan(14, 0, 0, 0);
                }
            }

            if (string.Compare(settingsModel.Version, "1.4") == 0)
            {
                settingsModel.Version = "1.5";

                // Models from 1.4 get encrypted connections on both sides, but only the target
                // trusts the server certificate.
                settingsModel.SourceEncryptConnection = true;
                settingsModel.SourceTrustServerCertificate = false;

                settingsModel.TargetEncryptConnection = true;
                settingsModel.TargetTrustServerCertificate = true;
            }

            // Runs for models of any version, so all three specifics lists are non-null whenever
            // the method returns.
            foreach (var dynamicCRM in settingsModel.DynamicCRMOnlines)
            {
                if (dynamicCRM.WorkflowSpecifics == null)
                {
                    dynamicCRM.WorkflowSpecifics = new System.Collections.Generic.List<Models.Settings.SpecificTime>();
                }
                if (dynamicCRM.ProcessingStepSpecifics == null)
                {
                    dynamicCRM.ProcessingStepSpecifics = new System.Collections.Generic.List<Models.Settings.SpecificTime>();
                }
                if (dynamicCRM.InactiveUserSpecifics == null)
                {
                    dynamicCRM.InactiveUserSpecifics = new System.Collections.Generic.List<Models.Settings.SpecificUser>();
                }
            }

            return settingsModel;
        }

        /// <summary>
        /// Update Service settings from model
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="settingsModel"></param>
        public static void UpdateServiceSettingsFromModel(ref ExtendedServiceSettings settings, SettingsModel settingsModel)
        {
            settings.EnableDebugOutput = settingsModel.Debug;
            settings.Environment = settingsModel.Environment;
            settings.CultureInfo = settingsModel.CultureInfo;
            settings.MonitorAgentConnectionString = settingsModel.MonitorAgentConnectionString;

            var comparer = new Models.DynamicsCRMObjectComparer();

            // Update all webservices
            if (settingsModel.DynamicCRMOnlines != null)
            {
                // First drops each stored entry that the model no longer contains, then updates
                // matches or appends new ones; e.g. stored {A,B} and model {B,C} become {B} after
                // this line, then B is updated in place and C is added, giving {B,C}.
                settings.DynamicCRMOnlines = settings.DynamicCRMOnlines.Where(s => settingsModel.DynamicCRMOnlines.Contains(s, comparer)).ToList();

                foreach (var dynamicCRM in settingsModel.DynamicCRMOnlines)
                {
                    // Get webService
                    var dynamicCRMToUpdate = settings.DynamicCRMOnlines.SingleOrDefault(ws => comparer.Equals(ws, dynamicCRM));

                    // Modify fields
                    if (dynamicCRMToUpdate != null)
                    {
                        // Option objects and lists are assigned by reference, so after this the
                        // stored entry and the model share them.
                        dynamicCRMToUpdate.Name = dynamicCRM.Name;
                        dynamicCRMToUpdate.LicenseUsage = dynamicCRM.LicenseUsage;
                        dynamicCRMToUpdate.WorkflowOptions = dynamicCRM.WorkflowOptions;
                        dynamicCRMToUpdate.WorkflowSpecifics = dynamicCRM.WorkflowSpecifics;
                        dynamicCRMToUpdate.ProcessingStepSpecifics = dynamicCRM.ProcessingStepSpecifics;
                        dynamicCRMToUpdate.InactiveUserOptions = dynamicCRM.InactiveUserOptions;
                        dynamicCRMToUpdate.InactiveUserSpecifics = dynamicCRM.InactiveUserSpecifics;
                        dynamicCRMToUpdate.OrganizationUri = dynamicCRM.OrganizationUri;
                        dynamicCRMToUpdate.Username = dynamicCRM.Username;
                        dynamicCRMToUpdate.Password = dynamicCRM.Password;

                    }
                    else
                    {
                        // Add webService to settings
                        settings.DynamicCRMOnlines.Add(dynamicCRM);
                    }

                }
            }
            else
            {
                // A model without a list clears every stored entry.
                settings.DynamicCRMOnlines = new System.Collections.Generic.List<Models.DynamicsCRMObject>();
            }
        }

        /// <summary>
        /// Executes a .exe file
        /// </summary>
        /// <param name="pathToFile"></param>
        public static string ExecuteExe(string pathToFile)
        {
            string arguments = "/autoupdate=true";
            // Used only for the first line of the returned text, which shows the quoted path
            // followed by the arguments.
            string arg1 = "\"" + pathToFile + "\" " + arguments;
            string cmdOutput = arg1 + Environment.NewLine;
            using (Process process = new Process())
            {
                // Configure the process using the StartInfo properties.
                process.StartInfo.FileName = pathToFile;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.EnableRaisingEvents = true;
                process.Start();
                // The process gets half a second after start before its streams are read.
                Thread.Sleep(500);

                // Standard error is read on a separate task while standard output is read here, so
                // neither pipe can fill and block the child; standard output still comes first in
                // the result.
                System.Threading.Tasks.Task<string> errorTask = System.Threading.Tasks.Task.Run(() =>
                {
                    string errors = string.Empty;
                    while (!process.StandardError.EndOfStream)
                    {
                        string line = process.StandardError.ReadLine();
                        // Each line gets its own newline, so the error text ends in a newline
                        // whenever there was any.
                        errors += line + Environment.NewLine;
                    }
                    return errors;
                });

                while (!process.StandardOutput.EndOfStream)
                {
                    string line = process.StandardOutput.ReadLine();
                    cmdOutput += line + Environment.NewLine;
                }

                // Result blocks until standard error reaches its end, so all error lines come
                // after all output lines.
                cmdOutput += errorTask.Result;

                // Both streams are fully read by this point, so waiting here cannot stall on a
                // full pipe.
                process.WaitForExit();

                if (process.HasExited)
                {
                    // After WaitForExit this is true, so the text always ends with the exit code,
                    // e.g. "Exit code: 0", with no newline after it.
                    cmdOutput += $"Exit code: {process.ExitCode}";
                }
            }

            return cmdOutput;
        }
    }
}
