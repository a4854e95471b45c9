using System;

using System.Linq;
using System.ServiceProcess;

using Gallerel.Agent.AzureLogicApps;
using Gallerel.Agent.AzureLogicApps.Models;

using Gallerel.Libraries.Common.Gallerel;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Service.Models;

namespace Gallerel.Agent.AzureLogicAppsHost
{
    public partial class AzureLogicAppsHost : SimpleServiceBase
    {

        public AzureLogicAppsHost() : base("Azure Logic Apps")
        {
            InitializeComponent();
        }

        private Core _core;

        private IServiceSettings _settings;
        /// <summary>
        /// Builds the service settings and the Core. Any failure is logged and rethrown, so the
        /// caller (service host or console) sees that the start failed.
        /// </summary>
        public override void Init()
        {
            try
            {
                //
                // Read Settings
                this._settings = new ExtendedServiceSettings()
                {
                    ServiceName = this.ServiceName,

                    DefaultCacheTime = 30 // in seconds.
                };

                // Order matters: the model is upgraded to the latest version before it fills
                // _settings and is written back. The running service and the file then both hold
                // the upgraded shape.
                var settingsInJson = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

                // A null model means the settings file could not be read, and the service must not
                // start without it.
                if (settingsInJson == null)
                {
                    throw new Exception("There is a problem to read the configuration file (Settings.json). This condition is fatal and also prevents the service from starting. Please review the access rights and review the content of the configuration file.");
                }

                // Update settingsInJson to latest version.
                settingsInJson = Core.RefreshToLatestVersion(settingsInJson);

                // Write to settings to be used by service.
                ServiceApi.UpdateServiceSettingsFromModel(ref this._settings, settingsInJson);

                // Write latest model file.
                ServiceApiBase.WriteToSettingsFileJson(settingsInJson);

                // Created last, so it only ever receives fully populated, upgraded settings.
                this._core = new Core(ref this._settings);
            }

            catch (System.Configuration.ConfigurationErrorsException cee)
            {
                //
                // We have a problem we should inform the rest of the world
                // We should let the caller know so it can also perhaps log it in a standard location (ex event log).
                //
                Log4NetLogger logger = new Log4NetLogger(ref _settings);

                logger.LogError($"Failed to start the service due to a configuration error", cee);

                // Rethrow so the start fails rather than leaving the service running without a
                // Core.
                throw;
            }
            catch (Exception ex)
            {
                //
                // We have a problem we should inform the rest of the world
                // We should let the caller know so it can also perhaps log it in a standard location (ex event log).
                //
                Log4NetLogger logger = new Log4NetLogger(ref _settings);

                logger.LogError($"Failed to start the service due to an error", ex);

                throw;
            }
        }
        /// <summary>
        /// Rewrites the whole settings file; only Environment changes, and every other value is
        /// written back as it was read. Does not start the service.
        /// </summary>
        public static void SetEnvironment(string environment)
        {

            //
            // Read from settings
            var settings = ServiceApiBase.ReadFromSettingsFileJson<Gallerel.Agent.AzureLogicApps.Models.SettingsModel>();

            if (settings == null)
            {
                throw new Exception("There is a problem to read the configuration file (Settings.json). This condition is fatal and also prevents the service from starting. Please review the access rights and review the content of the configuration file.");
            }

            // Override Environment
            settings.Environment = environment;

            // Write configuration.
            ServiceApiBase.WriteToSettingsFileJson(settings);
        }

        protected override void OnStart(string[] args)
        {
            this.Init();
        }

        protected override void OnStop()
        {
            this._core.Stop();
        }
    }
}
