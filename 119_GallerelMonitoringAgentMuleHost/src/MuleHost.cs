using System;
using System.Configuration;

using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.Mule;
using Gallerel.MonitoringAgent.Mule.Models;

namespace Gallerel.MonitoringAgent.MuleHost {
    /// <summary>
    ///     Defines MuleHost, the execution host for the Mule Monitoring Agent
    /// </summary>
    public partial class MuleHost : SimpleServiceBase {
        #region Variables
        private Core _core;
        private IServiceSettings _settings;
        #endregion

        #region Constructor(s)
        /// <summary>
        ///     Initializes a new instance of the MuleHost class.
        /// </summary>
        public MuleHost() : base("Mule") {
            InitializeComponent();
        }
        #endregion

        #region Public methods
        public override void Init() {
            try {
                _settings = new ExtendedServiceSettings { ServiceName = ServiceName };

                // Check if we need to update to latest SettingFile Version
                var settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
                
                // The cast cannot fail because _settings was just created as
                // ExtendedServiceSettings; the typed variable is needed for the ref parameter
                // below.
                var serviceSettings = (ExtendedServiceSettings)_settings; // Cast to get Service Metadata, if exists

                // The upgraded model is written back before it is applied, so the file on disk
                // matches what the service runs with.
                settingsModel = Core.RefreshToLatestVersion(settingsModel);

                // Save changes
                ServiceApiBase.WriteToSettingsFileJson(settingsModel);

                // Use settings from SettingsModel
                ServiceApi.UpdateServiceSettingsFromModel(ref serviceSettings, settingsModel);

                // Core is created last so it receives settings already updated from the model.
                _core = new Core(ref _settings);
            }
            catch (ConfigurationErrorsException ce) {
                // The error is logged and rethrown, so a failed start stops the service from
                // running.
                new Gallerel.Libraries.Service.Loggers.Log4NetLogger(ref _settings).LogError("Failed to start the service due to a configuration error", ce);
                throw;
            }
            catch (Exception e) {
                new Gallerel.Libraries.Service.Loggers.Log4NetLogger(ref _settings).LogError("Failed to start the service due to a error", e);
                throw;
            }
        }

        public static void SetEnvironment(string environment) {
            var settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

            settingsModel.Environment = environment;

            ServiceApiBase.WriteToSettingsFileJson<SettingsModel>(settingsModel);
        }
        #endregion

        #region Service Members
        protected override void OnStart(string[] args) {
            Init();
        }

        protected override void OnStop() {
            _core.Stop();
        }
        #endregion
    }
}
