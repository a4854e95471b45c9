/*
 * Runs the agent as a Windows service: on start it loads a JSON settings model, upgrades it to the
 * latest version through Core and writes it back only when the version changed, then builds the
 * service settings and a Core processing object from it. Init is the one setup path and is called
 * both from OnStart and from the console runner, and OnStop hands shutdown to the Core that Init
 * created. Any setup exception is logged and rethrown so that startup fails. SetEnvironment edits
 * only the Environment value in the same settings file and starts nothing.
 */
using Gallerel.Agent.LogicApps;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Service.Models;
using Gallerel.Agent.LogicApps.Models;

namespace Gallerel.Agent.LogicAppsHost
{
    public class LogicAppsHost : SimpleServiceBase
    {
        /// <summary>
        /// Created in Init; OnStop calls into it, so Init has to run before a stop.
        /// </summary>
        private Core _core;
        private ExtendedServiceSettings _extendedSettings;
        /// <summary>
        /// Interface view of the extended settings, passed by reference to Core and to the loggers.
        /// </summary>
        private IServiceSettings _settings;
        private System.ComponentModel.IContainer components = null;

        public LogicAppsHost() : base("Logic Apps")
        {            
            InitializeComponent();            
        }

        public override void Init()
        {
            try
            {
                _extendedSettings = new ExtendedServiceSettings() { ServiceName = this.ServiceName };
                // Both fields now refer to the same object, so the catch blocks below can build a
                // logger from whatever has been set so far.
                _settings = _extendedSettings;

                // Read basic settings file.
                var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

                // Check versions and update if needed.
                string old_version = settings.Version;
                // The version is compared before and after the upgrade so the file is rewritten
                // only when it changed, for example from "1" to "2".
                settings = Core.RefreashToLatestVersion(settings);

                if (old_version != settings.Version)
                {
                    // Update File with new settings.
                    ServiceApiBase.WriteToSettingsFileJson(settings);
                }

                // Create settings from basic file.
                ServiceApi.UpdateServiceSettingsFromModel(ref _extendedSettings, settings);

                // Create all processing objects.
                _core = new Core(ref _settings);
            }
            catch (System.Configuration.ConfigurationErrorsException exConfig)
            {
                // Log fatal error and terminate.
                Log4NetLogger logger = new Log4NetLogger(ref _settings);
                // Rethrowing after logging makes the start fail instead of running without a Core.
                logger.LogError("Failed to start the service due to a configuration error", exConfig);

                throw;
            }
            catch (System.Exception ex)
            {
                // Log fatal error and terminate.
                Log4NetLogger logger = new Log4NetLogger(ref _settings);
                logger.LogError("Failed to start the service due to a error", ex);

                throw;
            }
        }

        /// <summary>
        /// Read-modify-write of the settings file that replaces only Environment, used by the
        /// console /setenvironment= switch.
        /// </summary>
        public static void SetEnvironment(string environment)
        {
            var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
            settings.Environment = environment;

            ServiceApiBase.WriteToSettingsFileJson(settings);

        }
        #region Service Methods

        protected override void OnStart(string[] args)
        {
            Init();
        }

        protected override void OnStop()
        {
            _core.Stop();
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #region Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #endregion
    }
}
