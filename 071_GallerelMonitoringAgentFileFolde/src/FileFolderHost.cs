/*
 * Runs the file-folder monitoring agent as a service built on MonitorAgentHostServiceBase. The
 * constructor passes the agent name, the ServiceApi type and settings whose debug flag and
 * environment both come from the JSON settings file. Init checks that the settings file exists,
 * checks the environment, then reads the settings, passes them through RefreshToLatestVersion and
 * writes them back. It then builds a ServiceApi over the base class's version, connection, user
 * and settings, and hands it to StartWebServiceHost. SetEnvironment only edits the stored
 * environment and starts nothing, so the console entry point can call it on its own.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Security;
using System.ServiceProcess;
using Gallerel.Libraries.Agents.Core;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.MonitoringAgent.FileFolder.Models;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;

namespace Gallerel.MonitoringAgent.FileFolderHost {
    public class FileFolderHost : MonitorAgentHostServiceBase {
        private System.ComponentModel.IContainer components;
        private ServiceController serviceController1;

        /// <summary>
        /// The agent's ServiceApi works on ExtendedServiceSettings; debug output and environment
        /// come from the settings file, as the IIS host fills them.
        /// </summary>
        public FileFolderHost() : base("File Folder", typeof(Gallerel.MonitoringAgent.FileFolder.ServiceApi), new ExtendedServiceSettings { DefaultCacheTime = 30, EnableDebugOutput = Gallerel.MonitoringAgent.FileFolder.ServiceApi.ReadFromSettingsFileJson<SettingsModel>().Debug, Environment = Gallerel.MonitoringAgent.FileFolder.ServiceApi.ReadFromSettingsFileJson<SettingsModel>().Environment }) {
            // InitializeComponent assigns only serviceController1, so the components field is left
            // as it was.
            InitializeComponent();
        }

        /// <summary>
        /// Start the service.
        /// </summary>
        public override void Init() {
            try {
                this.LogInformation("Starting the Monitoring Agent " + _settings.ServiceName);

                // Verify if file exists
                VerifyIfSettingsFileExists("SettingsFile");

                // Try to connect to Gallerel
                VerifyEnvironment();

                // Load Settings file
                SettingsModel settings = Gallerel.MonitoringAgent.FileFolder.ServiceApi.RefreshToLatestVersion(Gallerel.MonitoringAgent.FileFolder.ServiceApi.ReadFromSettingsFileJson<SettingsModel>());
                // Writing the refreshed model back makes the file on disk match it before the web
                // service host is started.
                Gallerel.MonitoringAgent.FileFolder.ServiceApi.WriteToSettingsFileJson<SettingsModel>(settings);

                // Start the service host.
                var contract = new Gallerel.MonitoringAgent.FileFolder.ServiceApi(this._version, ref this._apiConnection, this._currentUser, ref this._settings);

                // _apiConnection and _settings are passed by ref, so the ServiceApi constructor
                // can assign the host's own fields rather than copies.
                StartWebServiceHost(
                    typeof(Gallerel.MonitoringAgent.FileFolder.ServiceApi),
                    contract,
                    true);

            }
            catch (ConfigurationErrorsException ex) {
                // Configuration errors get their own log message, then are rethrown so a caller
                // such as the console Main still sees the failure.
                this.LogError("Failed to start the service due to a configuration error", ex);

                throw ex;
            }
            catch (Exception ex) {
                // Any other exception is logged the same way and rethrown; nothing is started past
                // the step that failed.
                this.LogError("Failed to start the service due to an error", ex);

                throw ex;
            }
        }

        /// <summary>
        /// Sets the environment in the settings file.
        /// </summary>
        internal static void SetEnvironment(string environment) {
            // Load Settings file
            var settings = Gallerel.MonitoringAgent.FileFolder.ServiceApi.ReadFromSettingsFileJson<SettingsModel>();
            // Only Environment changes; every other value read from the file is written back as it
            // was read.
            settings.Environment = environment;
            Gallerel.MonitoringAgent.FileFolder.ServiceApi.WriteToSettingsFileJson<SettingsModel>(settings);

        }

        protected override void Dispose(bool disposing) {
            // Container-held components are released only on an explicit dispose, not when
            // finalizing, before the base class cleans up.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.serviceController1 = new System.ServiceProcess.ServiceController();
        }
    }
}
