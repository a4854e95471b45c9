using System;
using System.ComponentModel;
using System.Configuration;
using Gallerel.Agent.Azure;
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;

namespace Gallerel.Agent.AzureHost
{
    public class AzureHost : SimpleServiceBase
    {
        private Core _core;
        private IServiceSettings _settings;
        private IContainer components;

        public AzureHost()
            : base("Azure")
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order matters: the file is upgraded and written back before the core is built. A failed
        /// core start then still leaves the file in the latest version. Failures are logged and
        /// rethrown, so the service start or console run fails.
        /// </summary>
        public override void Init()
        {
            try
            {
                // Under Mono, System.Web's first URL encoding (of a storage path in an action's
                // view) reads its encoder from the web configuration, which then stands in for the
                // service's own: appSettings, and so SettingsFile, read empty from then on. The
                // default encoder, set first, leaves the service's configuration in place.
                System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();

                // Create Default Settings used to Load settings file
                _settings = new ExtendedServiceSettings
                    { ServiceName = ServiceName, DefaultCacheTime = 30 };

                // Read and Refresh Local Settings file
                var settingsModel =
                    ServiceApi.RefreshToLatestVersion(ServiceApiBase
                        .ReadFromSettingsFileJson<SettingsModel>());

                // Write Local Settings File!
                ServiceApiBase.WriteToSettingsFileJson(settingsModel);

                // Update Service Settings ('Extend properties')
                ServiceApi.UpdateServiceSettingsFromModel(ref _settings, settingsModel);

                // Start a Core Service Process
                _core = new Core(ref _settings, true);
            }
            catch (ConfigurationErrorsException ex)
            {
                // When a step after the defaults fails, _settings already holds the service name
                // and cache time for the logger.
                new Log4NetLogger(ref _settings, null).LogError("Failed to start the service due to a configuration error",
                    ex);
                throw;
            }
            catch (Exception ex)
            {
                new Log4NetLogger(ref _settings, null).LogError("Failed to start the service due to an error", ex);
                throw;
            }
        }

        protected override void OnStart(string[] args)
        {
            Init();
        }

        /// <summary>
        /// Static, so the console option can run without building a service. Only Environment
        /// changes here; the file is upgraded on the next Init.
        /// </summary>
        public static void SetEnvironment(string environment)
        {
            // Read Settings, apply Updated Configuration & Write the file to Disk!
            var settingsModel =
                ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

            // Refresh Environment
            settingsModel.Environment = environment;

            // Write Local Settings File!
            ServiceApiBase.WriteToSettingsFileJson(settingsModel);
        }

        protected override void OnStop()
        {
            _core.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }

        #endregion
    }
}
