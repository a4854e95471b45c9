using System.IO;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Models.Generic.Diagnostics;
using Gallerel.Libraries.Agents;
using Gallerel.Agent.LogicApps.Models;
using Gallerel.Agent.LogicApps.Models.Settings;
using Gallerel.Agent.LogicApps.WorkerItems;
using Newtonsoft.Json.Linq;

namespace Gallerel.Agent.LogicApps
{
    /// <summary>
    /// The service feature core.
    /// </summary>
    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        private SourceManager _sourceManager;

        /// <summary>
        /// The constructor.
        /// </summary>
        public Core(ref IServiceSettings settings)
            : base(typeof(Core), ref settings)
        {
            // Order matters: the source manager is created before the API and the monitor that
            // share it, and all work items are added before StartAll.
            this.Log("Initialize", LogLevel.DEBUG);

            // Verify that we got all required configuration file.
            this.VerifyEnvironment();

            // Verify that the settings file exists.
            this.VerifyIfSettingsFileExists("SettingsFile");

            // Create source manager
            this._sourceManager = new SourceManager(ref this._settings);

            // Create our API
            ServiceApi serviceApi = new ServiceApi(ref this._sourceManager, this._version, ref this._apiConnection, this._currentUser, ref this._settings);

            // Start our Host
            this.StartWebServiceHost(typeof(ServiceApi), serviceApi);

            // Create our monitor
            LogicAppsMonitorWorkItem monitorWorkItem = new LogicAppsMonitorWorkItem(ref this._sourceManager, TimeHelper.SecondsToMilliseconds(30), this._currentUser, ref this._settings);

            // Add the work item
            this.workItemController.AddWorkItem(monitorWorkItem, true);

            // Wait a sec to get the monitoing going first
            Thread.Sleep(2000);

            // Create our logging WorkerItem
            LogicAppsLogWorkItem logWorkItem = new LogicAppsLogWorkItem(TimeHelper.SecondsToMilliseconds(60), this._currentUser, ref this._settings);

            // Add the work item
            this.workItemController.AddWorkItem(logWorkItem, false);

            // Start all the work items
            this.workItemController.StartAll();
        }

        /// <summary>
        /// Refreash to latest version
        /// </summary>
        /// <param name="settingsModel"></param>
        /// <returns></returns>
        public static SettingsModel RefreashToLatestVersion(SettingsModel settingsModel)
        {
            #region Refactor for earlier versions

            // Ensure backwards compatibility 4.3.0.xxx
            if (settingsModel.Subscriptions == null)
            {
                // Must run before the version steps and the null-check loop, which both index or
                // enumerate Subscriptions.
                settingsModel.Subscriptions = new List<SubscriptionSettings>();
            }

            // Refactor
            if (string.Compare(settingsModel.Version, "1.1") == 0)
            {
                // Version 1.1 files are re-read as raw JSON because each subscription there
                // carries a single "ResourceGroup" string that the current model no longer has.
                string jstring = ReadFromSettingsFile();

                JObject jObject = JObject.Parse(jstring);

                int x = 0;

                foreach (var item in jObject["Subscriptions"])
                {
                    string resourceGroup = (string)item["ResourceGroup"];

                    // Relies on the raw "Subscriptions" array matching settingsModel.Subscriptions
                    // in order and count; a longer raw array throws ArgumentOutOfRangeException.
                    // Each old single group becomes a one-item list, e.g. "rg-a" gives [{ Name =
                    // "rg-a" }].
                    settingsModel.Subscriptions[x].ResourceGroups = new List<ResourceGroupSettings> { new ResourceGroupSettings { Name = resourceGroup } };

                    x++;
                }

                settingsModel.Version = "1.2";
            }

            // Runs after the 1.1 step on purpose, so a 1.1 file upgrades through 1.2 to 1.3 in one
            // call. Going from 1.2 to 1.3 changes only the version string.
            if (string.Compare(settingsModel.Version, "1.2") == 0)
            {
                settingsModel.Version = "1.3";
            }

            // Enforce null check
            foreach (SubscriptionSettings subscription in settingsModel.Subscriptions)
            {
                // After this loop every subscription has non-null ResourceGroups, Log and Monitor,
                // whatever version it came from.
                if (subscription.ResourceGroups == null)
                {
                    subscription.ResourceGroups = new List<ResourceGroupSettings>();
                }
                if (subscription.Log == null)
                {
                    subscription.Log = new LogSettings();
                }
                if (subscription.Monitor == null)
                {
                    subscription.Monitor = new MonitorSettings();
                }
            }
            #endregion

            return settingsModel;
        }

        /// <summary>
        /// Defines what the service need to do when it stops...
        /// </summary>
        public void Stop()
        {
            // Clearing the host after Close lets a second Stop skip closing it again.
            if (_webServiceHost != null)
            {
                this._webServiceHost.Close();
                this._webServiceHost = null;
            }

            // Stop all the work item
            this.workItemController.StopAll();
        }

        protected static string ReadFromSettingsFile()
        {
            // Reads the same "SettingsFile" app setting checked in the constructor; a missing key
            // throws NullReferenceException here.
            string settingsFile = ConfigurationManager.AppSettings["SettingsFile"].ToString();

            using (StreamReader sr = new StreamReader(settingsFile))
            {
                string txt = sr.ReadToEnd();

                sr.Close();

                return txt;
            }

        }


    }
}
