/*
 * Runs the monitoring agent service. The constructor logs, checks the environment and the settings
 * file, and builds one SourceManager that the web service API and five monitor work items share.
 * The ServiceApi is hosted as a web service and then linked back into the SourceManager. Each work
 * item gets the same SourceManager, current user and settings, with a 300-second interval
 * argument, before the controller starts them all. Stop closes the web host and stops the work
 * items. ExecuteExe runs an executable with an auto-update argument and returns its command line,
 * output, errors and exit code as one string.
 */
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.WorkerItems;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Service.Contracts;
using System;
using System.Diagnostics;

namespace Gallerel.Agent.Azure
{
    public class Core : Libraries.Agents.MonitorAgentWorkItemControllerServiceCore
    {
        #region Fields

        /// <summary>
        /// Shared by reference with the ServiceApi and every work item, so they all act on the same
        /// source state.
        /// </summary>
        public readonly SourceManager _sourceManager;
        #endregion
        #region Constructor, Destructor

        public Core(ref IServiceSettings settings, bool open = true)
            : base(typeof(Core), ref settings)
        {
            Log("Init");

            // Do some context checks before starting
            VerifyEnvironment();

            VerifyIfSettingsFileExists("SettingsFile");

            // Must be built after the checks and before the API and work items, since both take it
            // by reference.
            _sourceManager = new SourceManager(ref _settings, ref workItemController);

            ServiceApi weapi;
            try
            {
                weapi = new ServiceApi(ref _sourceManager, _version, ref _apiConnection, _currentUser, ref _settings);
                StartWebServiceHost(typeof(ServiceApi), weapi, open);
                // Assigned only after the host starts, so if construction or hosting throws, the
                // SourceManager gets no ServiceApi.
                _sourceManager.ServiceApi = weapi;
            }
            catch (Exception ex)
            {
                LogError("Could not start the service api", ex);
                Stop();
            }

            var every300Seconds = TimeHelper.SecondsToMilliseconds(300);

            #region Add work items
            var every3600Seconds = TimeHelper.SecondsToMilliseconds(3600.0);

            AzureAppServicesMonitorWorkItem appServices = new AzureAppServicesMonitorWorkItem(ref _sourceManager, every300Seconds, _currentUser, ref _settings);
            ((ExtendedServiceSettings)_settings).WorkItemWebJobs = appServices;
            workItemController.AddWorkItem(appServices);

            AzureStorageMonitorWorkItem azureStorage = new AzureStorageMonitorWorkItem(ref _sourceManager, every300Seconds, _currentUser, ref _settings);
            workItemController.AddWorkItem(azureStorage);

            FunctionThresholdsMonitorWorkItem functionThresholds = new FunctionThresholdsMonitorWorkItem(ref _sourceManager, every300Seconds, _currentUser, ref _settings);
            workItemController.AddWorkItem(functionThresholds);

            APIManagementServicesMonitorWorkItem apiManagementServices = new APIManagementServicesMonitorWorkItem(ref _sourceManager, every300Seconds, _currentUser, ref _settings);
            workItemController.AddWorkItem(apiManagementServices);

            AzureResourceMonitorWorkItem commonAzureResources = new AzureResourceMonitorWorkItem(ref _sourceManager, every300Seconds, _currentUser, ref _settings);
            workItemController.AddWorkItem(commonAzureResources);

            #endregion

            // Runs after every AddWorkItem call, so all five items are registered before any of
            // them starts.
            workItemController.StartAll();
        }

        /// <summary>
        /// Closes and clears the web host at most once, because later calls find it null, then
        /// stops the controller's work items.
        /// </summary>
        public void Stop()
        {
            if (_webServiceHost != null)
            {
                _webServiceHost.Close();
                _webServiceHost = null;
            }

            workItemController.StopAll();
        }
        #endregion

        /// <summary>
        /// Blocks the caller until the child exits; standard output comes before standard error in
        /// the result.
        /// </summary>
        public static string ExecuteExe(string pathToFile)
        {
            string args = "/autoupdate=true";

            string argsAll = @"""" + pathToFile + @"""" + " " + args;

            Trace.WriteLine(argsAll);

            string output = argsAll + Environment.NewLine;

            using (Process process = new Process())
            {
                process.StartInfo.FileName = pathToFile;
                process.StartInfo.Arguments = args;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.EnableRaisingEvents = true;

                process.Start();
                System.Threading.Thread.Sleep(500);


                // Standard error is read on a separate task while standard output is read here, so
                // neither pipe can fill and block the child.
                System.Threading.Tasks.Task<string> errorTask = System.Threading.Tasks.Task.Run(() =>
                {
                    string errors = string.Empty;
                    while (!process.StandardError.EndOfStream)
                    {
                        errors = errors + (process.StandardError.ReadLine() + Environment.NewLine);
                    }
                    return errors;
                });

                while (!process.StandardOutput.EndOfStream)
                {
                    output = output + (process.StandardOutput.ReadLine() + Environment.NewLine);
                }

                // Result waits for the error task, so both pipes have been read to the end before
                // WaitForExit.
                output = output + errorTask.Result;

                process.WaitForExit();

                // Once WaitForExit returns this holds, so the exit code is appended, with no
                // newline after it.
                if (process.HasExited)
                {
                    output += string.Format("Exit code: {0}", process.ExitCode);
                }
            }

            return output;
        }
    }
}
