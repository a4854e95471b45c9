/*
 * Hosts the Dynamics CRM monitoring core as a Windows service. Init builds the service settings,
 * refreshes the JSON settings model, saves it back and then constructs the core. OnStart only
 * delegates to Init, and OnStop stops the core. SetEnvironment reuses the same read, refresh and
 * write path to change only the environment value, without starting anything. The core field is
 * set only in Init, so Init must finish before OnStop is called.
 */
using Gallerel.MonitoringAgent.DynamicsCRM;
using System;
using System.Configuration;
using System.Diagnostics;
using System.ServiceProcess;
using Gallerel.MonitoringAgent.DynamicsCRM.Models;
using Gallerel.MonitoringAgent.DynamicsCRM.Models.Settings;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Service.Loggers;
using System.Runtime.Remoting.Messaging;
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.MonitoringAgent.DynamicsCRMHost
{
    public partial class DynamicsCRMHost : SimpleServiceBase
    {
        #region Properties and Members

        /// <summary>
        /// Created at the end of Init from the shared settings, and stopped by OnStop.
        /// </summary>
        private DynamicsCRM.Core _core;

        /// <summary>
        /// Typed as the interface, but Init always creates it as ExtendedServiceSettings, which the
        /// later cast depends on.
        /// </summary>
        private IServiceSettings _settings;

        protected override void OnStart(string[] args)
        {
            this.Init();
        }

        protected override void OnStop()
        {
            _core.Stop();
        }

        public override void Init()
        {
            try
            {
                // Constructor for the service, needs to be assigned a service name string argument
                _settings = new ExtendedServiceSettings()
                {
                    ServiceName = ServiceName,
                    EnableDebugOutput = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>().Debug,
                    Environment = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>().Environment,

                    DefaultCacheTime = 10
                };

                // This fresh read is the one that gets refreshed and written back; the two reads
                // above only supply Debug and Environment to the service settings.
                SettingsModel settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

                // The refreshed model replaces the one just read, so both the service settings
                // update and the file write below use it.
                settings = DynamicsCRM.Core.RefreshToLatestVersion(settings);

                // The typed local is needed because a ref argument must be a variable of the exact
                // parameter type.
                ExtendedServiceSettings extendedSettings = (ExtendedServiceSettings)_settings;
                DynamicsCRM.Core.UpdateServiceSettingsFromModel(ref extendedSettings, settings);
                // The file is written only after the service settings are updated, so the
                // refreshed model is on disk before the core starts.
                ServiceApiBase.WriteToSettingsFileJson<SettingsModel>(settings);

                // Start
                _core = new DynamicsCRM.Core(ref _settings);
            }
            catch (ConfigurationErrorsException configurationException)
            {
                // Handle configuration error exception
                var logger = new Log4NetLogger(ref _settings, null);

                logger.LogError("Failed to start the service due to a configuration error", configurationException);
                // Rethrowing after logging keeps the original stack trace and makes the service
                // start fail.
                throw;
            }
            catch (Exception ex)
            {
                // Handle other exceptions
                var logger = new Log4NetLogger(ref _settings, null);

                logger.LogError("Failed to start the service due to a error", ex);
                throw;
            }
        }

        public static void SetEnvironment(string environment)
        {
            SettingsModel settings = Gallerel.Libraries.Service.ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

            settings = DynamicsCRM.Core.RefreshToLatestVersion(settings);

            settings.Environment = environment;

            Gallerel.Libraries.Service.ServiceApiBase.WriteToSettingsFileJson<SettingsModel>(settings);
        }
        #endregion

        public DynamicsCRMHost() : base("Dynamics CRM")
        {
            InitializeComponent();
        }
    }
}
