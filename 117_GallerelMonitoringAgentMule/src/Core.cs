/*
 * Starts a monitoring service and migrates its settings. The constructor checks the environment
 * and settings file, then builds one SourceManager and shares it by reference with three
 * coordinator work items and the ServiceApi web service. The work items are registered and started
 * before the web host opens, and any failure during startup is logged and followed by Stop.
 * RefreshToLatestVersion upgrades a SettingsModel step by step to version "1.8" and copies its
 * Debug value into the static DebugFlag. Stop shuts the web host first and then every work item
 * the controller holds.
 */
namespace Gallerel.MonitoringAgent.Mule
{
    using System;
    using System.ServiceModel;

    using Libraries.Common.Generic;
    using Libraries.Agents;
    using Libraries.Service.Contracts;
    using Models;
    using WorkerItems;

    using Newtonsoft.Json.Linq;

    public class Core : MonitorAgentWorkItemControllerServiceCore
    {
        /// <summary>
        /// The one SourceManager instance handed by ref to every coordinator and to ServiceApi, so
        /// they all work from the same sources.
        /// </summary>
        private readonly SourceManager _sourceManager;
        public Core(ref IServiceSettings settings, bool open = true) : base(typeof(Core), ref settings)
        {
            try
            {
                this.LogInformation("Init");
                this.VerifyEnvironment();
                this.VerifyIfSettingsFileExists("SettingsFile");

                // Init runs here, before any coordinator or the API receives the manager.
                this._sourceManager = new SourceManager(ref this._settings);
                this._sourceManager.Init();

                // The same 60000 value and the same user and settings go to all three
                // coordinators.
                var mule = new MuleCoordinatorWorkerItem(ref this._sourceManager, 60000, this._currentUser, ref this._settings);
                // Registering with the controller before starting lets the StopAll call in Stop
                // reach this item.
                this.workItemController.AddWorkItem(mule, true);
                mule.Start(true);

                var cloudHubs = new CloudHubsCoordinatorWorkerItem(ref this._sourceManager, 60000, this._currentUser, ref this._settings);
                this.workItemController.AddWorkItem(cloudHubs, true);
                cloudHubs.Start(true);

                var hybrids = new HybridsCoordinatorWorkerItem(ref this._sourceManager, 60000, this._currentUser, ref this._settings);
                this.workItemController.AddWorkItem(hybrids, true);
                hybrids.Start(true);

                var service = new ServiceApi(ref this._sourceManager, this._version, ref this._apiConnection, this._currentUser, ref this._settings);
                // The web host starts last, after the coordinators. The open flag is passed
                // through unchanged.
                this.StartWebServiceHost(typeof(ServiceApi), service, open);
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the constructor returns an object that Stop
                // has already shut down.
                this.LogError("Can not start the service", ex);
                this.Stop();
            }
        }

        /// <summary>
        /// Each block matches one exact version and raises it by one, so the steps run in order.
        /// From "1.0" every block runs up to "1.8". A model already at "1.8", or at a version no
        /// block names, passes through unchanged apart from the list defaults and the debug flag.
        /// </summary>
        public static SettingsModel RefreshToLatestVersion(SettingsModel settingsModel)
        {
            if (Strings.Compare(settingsModel.Version, "1.0", true))
            {
                settingsModel.Version = "1.1";
            }

            if (Strings.Compare(settingsModel.Version, "1.1", true))
            {
                settingsModel.Version = "1.2";
            }

            // The lists get empty defaults before any loop below walks them.
            if (settingsModel.Mules == null)
            {
                settingsModel.Mules = new System.Collections.Generic.List<Models.MuleObject>();
            }

            if (settingsModel.Mules4 == null)
            {
                settingsModel.Mules4 = new System.Collections.Generic.List<Models.Settings.Mule4Object>();
            }

            if (Strings.Compare(settingsModel.Version, "1.2", true))
            {
                foreach (var ES in settingsModel.Mules)
                {
                    ES.Enabled = true;
                }

                foreach (var hybrid in settingsModel.Mules4)
                {
                    hybrid.Enabled = true;

                    foreach (var env in hybrid.Environments)
                    {
                        env.Enabled = true;
                    }
                }

                settingsModel.Version = "1.3";
            }


            if (Strings.Compare(settingsModel.Version, "1.3", true))
            {
                foreach (var hybrid in settingsModel.Mules4)
                {
                    hybrid.IsEUPanel = false; // set ISEUPanel flag to false for existing hybrid panels
                }

                settingsModel.Version = "1.4";
            }

            if (Strings.Compare(settingsModel.Version, "1.4", true))
            {
                foreach (var hybrid in settingsModel.Mules4)
                {
                    hybrid.UseConnectedAppsAuth = false; // set UseConnctedAppsAuth flag to false for existing hybrid panels
                }

                settingsModel.Version = "1.5";
            }
            
            if (Strings.Compare(settingsModel.Version, "1.5", true))
            {
                foreach (var hybrid in settingsModel.Mules4)
                {
                    hybrid.UseProxy = false; // set UseProxy flag to false for existing hybrid panels
                    hybrid.ProxyUri = string.Empty;
                    hybrid.ProxyPort = 0;
                }

                settingsModel.Version = "1.6";
            }

            // Handle Mule4 object name change
            if (Strings.Compare(settingsModel.Version, "1.6", true))
            {
                //-------------Import JSON into JObject----------------------
                string jsonContent = ServiceApi.ReadFromSettingsFileDisk();
                var o = JObject.Parse(jsonContent);

                // From "1.6" or older, Mules4 is replaced with the "MuleCloudHubs" array read from
                // disk when that key exists. This drops any changes that earlier steps in the same
                // run made to Mules4.
                if (o["MuleCloudHubs"] != null)
                {
                    settingsModel.Mules4 = o["MuleCloudHubs"].ToObject<System.Collections.Generic.List<Models.Settings.Mule4Object>>();
                }

                settingsModel.Version = "1.7";
            }

            // Handle ProxyPassword and ProxyUsername
            if (Strings.Compare(settingsModel.Version, "1.7", true))
            {
                // This step runs on Mules4 as the "1.6" step left it, including a list just loaded
                // from disk.
                foreach (var Hybrid in settingsModel.Mules4)
                {
                    Hybrid.ProxyUsername = "";
                    Hybrid.ProxyPassword = "";
                }

                settingsModel.Version = "1.8";
            }





            // This runs on every call, whatever the starting version.
            DebugFlag.DebugMode = settingsModel.Debug;

            return settingsModel;
        }

        public void Stop()
        {
            // With no host, only the work items are stopped.
            if (this._webServiceHost != null)
            {
                // Close is only attempted on a host that is still open or opening; a faulted host
                // is aborted and a closing host is simply dropped.
                if (this._webServiceHost.State != CommunicationState.Faulted && this._webServiceHost.State != CommunicationState.Closed && this._webServiceHost.State != CommunicationState.Closing)
                {
                    this._webServiceHost.Close();
                }
                else if (this._webServiceHost.State == CommunicationState.Faulted)
                {
                    this._webServiceHost.Abort();
                }

                // Clearing the field makes a second Stop skip the host.
                this._webServiceHost = null;
            }

            this.workItemController.StopAll();
        }
    }



    /// <summary>
    /// A process-wide flag. RefreshToLatestVersion sets it each time it is called.
    /// </summary>
    public static class DebugFlag
    {
        public static bool DebugMode { get; set; }
    }
}
