using Gallerel.Libraries.Contracts.ServiceContracts;

using Newtonsoft.Json;

using Gallerel.MonitoringAgent.DataPower;
using Gallerel.MonitoringAgent.DataPower.Models.Settings;

using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace Gallerel.MonitoringAgent.DataPowerHost
{
    public partial class DataPowerHost : Gallerel.Libraries.Agents.Core.MonitorAgentHostServiceBase
    {
        Gallerel.MonitoringAgent.DataPower.Core _core;
        
        private IContainer components = null;

        public DataPowerHost() : base(
            "DataPower",
            typeof(Gallerel.MonitoringAgent.DataPower.ServiceApi),
            new Gallerel.MonitoringAgent.DataPower.Models.ExtendedServiceSettings())
        {
            InitializeComponent();
        }

        public override void Init()
        {
            try
            {
                LogInformation("Init", null);

                VerifyIfSettingsFileExists("SettingsFile");

                var settingsModel = Gallerel.Libraries.Service.ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

                var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(settingsModel);

                // Refresh it with new data, if exists.
                settingsModel = Gallerel.MonitoringAgent.DataPower.Core.RefreshToLatestVersion(settingsModel);

                var jsonStringRefreshed = Newtonsoft.Json.JsonConvert.SerializeObject(settingsModel);

                // If new version then save settings.
                if (!Gallerel.Libraries.Common.Generic.Strings.Compare(jsonString, jsonStringRefreshed))
                {
                    // Write to file...
                    Gallerel.Libraries.Service.ServiceApiBase.WriteToSettingsFileJson(settingsModel);
                }

                // Load Settings and Core!
                ServiceApi.UpdateServiceSettingsFromModel(ref _settings, settingsModel);

                VerifyEnvironment();

                _core = new Core(ref this._settings);

                var serviceApi = new ServiceApi(this._version, ref this._apiConnection, this._currentUser, ref this._settings);

                StartWebServiceHost(typeof(Gallerel.MonitoringAgent.DataPower.ServiceApi), serviceApi); 
            }
            catch (System.Configuration.ConfigurationErrorsException ex)
            {
                LogError($"Failed to start the service due to a configuration error", ex);
                throw ex;
            }
            catch (Exception ex)
            {
                LogError($"Failed to start the service due to a error", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads the whole model, changes only Environment and writes the whole model back; the
        /// host reads it on its next start.
        /// </summary>
        public static void SetEnvironment(string environment)
        {
            var settingsModel = ServiceApi.ReadFromSettingsFileJson<SettingsModel>();
            settingsModel.Environment = environment;
            ServiceApi.WriteToSettingsFileJson(settingsModel);
        }

        protected override void OnStart(string[] args)
        {
            Init();
        }

        protected override void OnStop()
        {
            _core.Stop();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true to release managed resources</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
