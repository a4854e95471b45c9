/*
 * Builds and runs the monitoring agent service. The constructor checks the environment and the
 * settings file, then creates one SourceManager that is shared by the hosted ServiceApi and by the
 * monitor work item. It registers a monitor work item on a 30-second interval and a log work item
 * on a 60-second interval before starting them all. RefreashToLatestVersion upgrades a loaded
 * settings model step by step to version 1.3 and fills in missing sections. Stop closes the web
 * host and stops the work items.
 */
using log4net;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Configuration;
using Gallerel.MonitoringAgent.LogicApps.Models;
using System.Collections.Generic;

using Gallerel.Libraries.Service.WorkItems;
using Gallerel.MonitoringAgent.LogicApps.WorkerItems;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Common.Time;
using Gallerel.MonitoringAgent.LogicApps.Models.Settings;
using Gallerel.Libraries.Models.Generic.Diagnostics;

namespace Gallerel.MonitoringAgent.LogicApps
{
    #region CORE

    public class Core : Gallerel.Libraries.Agents.MonitorAgentWorkItemControllerServiceCore
    {
        #region PRIVATE FIELD

        private SourceManager _sourceManager;

        #endregion

        #region CONSTRUCTOR

        public Core(ref IServiceSettings settings) : base(typeof(Core), ref settings)
        {
            Log("Initialize", LogLevel.Trace);

            VerifyEnvironment();

            // Check that the settings file exists
            VerifyIfSettingsFileExists("SettingsFile");

            // The same SourceManager instance is passed to both the API and the monitor work item,
            // so both work on one shared source state.
            _sourceManager = new SourceManager(ref _settings);

            ServiceApi api = new ServiceApi(ref _sourceManager, _version, ref _apiConnection, _currentUser, ref _settings);
            StartWebServiceHost(typeof(ServiceApi), api);

            LogicAppsMonitorWorkItem monitorWorkerItem = new LogicAppsMonitorWorkItem(ref _sourceManager, TimeHelper.SecondsToMilliseconds(30), _currentUser, ref _settings);
            workItemController.AddWorkItem(monitorWorkerItem, true);

            System.Threading.Thread.Sleep(2000);

            LogicAppsLogWorkItem logWorkerItem = new LogicAppsLogWorkItem(TimeHelper.SecondsToMilliseconds(60), _currentUser, ref _settings);
            workItemController.AddWorkItem(logWorkerItem, false);

            workItemController.StartAll();
        }

        #endregion

        #region STATIC METHODS

        /// <summary>
        /// The version checks run one after another, so a 1.1 model becomes 1.2 and then 1.3 in a
        /// single call.
        /// </summary>
        public static SettingsModel RefreashToLatestVersion(SettingsModel settingsModel)
        {
            if (settingsModel.Subscriptions == null)
                settingsModel.Subscriptions = new List<SubscriptionSettings>();

            //Convert from version 1.1 to 1.2
            if (string.Compare(settingsModel.Version, "1.1") == 0)
            {
                // The 1.1 per-subscription ResourceGroup string is read from the raw settings
                // file, because the model itself only holds the 1.2 ResourceGroups list.
                JObject o = JObject.Parse(ReadFromSettingsFile());

                int count = 0;
                // JSON subscriptions are matched to model subscriptions by position. This assumes
                // the file and the model list them in the same order, and that the model has at
                // least as many entries as the file.
                foreach (JToken sub in o["Subscriptions"])
                {
                    string rg = (string)sub["ResourceGroup"];

                    settingsModel.Subscriptions[count].ResourceGroups = new List<ResourceGroupSettings>()
                    {
                        new ResourceGroupSettings()
                        {
                            Name = rg                            
                        }
                    };

                    count++;
                }

                settingsModel.Version = "1.2";
            }

            //Convert from version 1.2 to 1.3
            if (string.Compare(settingsModel.Version, "1.2") == 0)
            {
                // The 1.2 to 1.3 step only changes the version stamp.
                settingsModel.Version = "1.3";                
            }

            // This runs for every version, so ResourceGroups, Log and Monitor are never null on
            // return, for example after an older file that lacks them.
            foreach (SubscriptionSettings sub in settingsModel.Subscriptions)
            {
                if (sub.ResourceGroups == null)
                    sub.ResourceGroups = new List<ResourceGroupSettings>();

                if (sub.Log == null)
                    sub.Log = new LogSettings();

                if (sub.Monitor == null)
                    sub.Monitor = new MonitorSettings();
            }

            return settingsModel;
        }
        #endregion

        #region PUBLIC METHODS

        public void Stop()
        {
            // Setting the host to null after closing it means a second Stop call skips Close.
            if (_webServiceHost != null)
            {
                _webServiceHost.Close();
                _webServiceHost = null;
            }

            workItemController.StopAll();

            LogInformation("Integration MonitoringAgent Service was stopped!");
        }
        #endregion

        #region PROTECTED METHODS

        protected static string ReadFromSettingsFile()
        {
            string json;
            // The path comes from the same "SettingsFile" app setting that the constructor checks
            // exists.
            using (StreamReader sr = new StreamReader(ConfigurationManager.AppSettings["SettingsFile"].ToString()))
            {
                json = sr.ReadToEnd();
                sr.Close();
            }
            return json;
        }
        #endregion
    }

    #endregion
}
