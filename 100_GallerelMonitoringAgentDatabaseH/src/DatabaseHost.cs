using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.Database;
using Gallerel.MonitoringAgent.Database.Models;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.ServiceProcess;

namespace Gallerel.MonitoringAgent.DatabaseHost
{
    /// <summary>
    /// Gallerel.MonitoringAgent.DatabaseHost
    /// </summary>
    public class DatabaseHost : SimpleServiceBase
    {
        private Core _core;
        /// <summary>
        /// Passed by ref to Core and to the loggers, so they can replace the instance this field
        /// holds.
        /// </summary>
        private Libraries.Service.Contracts.IServiceSettings _settings;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseHost"/> class.
        /// </summary>
        public DatabaseHost() : base("Database")
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialization of the service.
        /// Reads the settings file and starts the Core component.
        /// </summary>
        public override void Init()
        {
            try
            {
                // Read settings from settings file using Global ServiceApi settings reader (only for this agent).
                var settings = ServiceApiBase.ReadFromSettingsFileJson<Database.Models.Settings.SettingsModel>();

                // Set the service name to the default service name
                this._settings = new ExtendedServiceSettings { ServiceName = this.ServiceName, DefaultCacheTime = 10 };

                // Update settings to latest version that has removed old items, added new items, and also updated some values
                var previousVersion = settings.Version;
                // The version is captured first because the refresh may return a different
                // instance, and the comparison below needs the value that was on disk.
                settings = Core.RefreshToLatestVersion(settings);

                // Persist to disk if not the same version as the one the was just read
                if (previousVersion != settings.Version)
                {
                    // The file is rewritten only when the refresh changed the version, so an
                    // already current file is never touched on start.
                    ServiceApiBase.WriteToSettingsFileJson(settings);
                }

                // Update Service Settings using the fields from the SettingsModel
                ServiceApi.UpdateServiceSettingsFromModel(this._settings, settings);

                // Start the Core component
                this._core = new Core(ref _settings);
            }
            catch (System.Configuration.ConfigurationErrorsException ex)
            {
                // Use a default logger here since the Core component is not yet initialized...
                var logger = new Libraries.Service.Loggers.Log4NetLogger(ref _settings, null);
                logger.LogError("Failed to start the service due to a configuration error", ex);

                // Separated from the general catch only for the log message; both paths rethrow.
                throw;
            }
            catch (System.Exception ex)
            {
                // Use a default logger here since the Core component is not yet initialized...
                var logger = new Libraries.Service.Loggers.Log4NetLogger(ref _settings, null);
                // The field may still be null here when reading the settings file threw before it
                // was assigned.
                logger.LogError("Failed to start the service due to an error", ex);

                // Rethrowing makes OnStart fail, so the service does not report as running without
                // a core.
                throw;
            }
        }

        /// <summary>
        /// Sets the environment in the settings file model and writes it to the settings file.
        /// </summary>
        /// <param name="environment">The environment.</param>
        internal static void SetEnvironment(string environment)
        {
            // Only Environment changes; no version refresh is applied, and a running core does not
            // see the change.
            var settings = ServiceApiBase.ReadFromSettingsFileJson<Database.Models.Settings.SettingsModel>();
            settings.Environment = environment;
            ServiceApiBase.WriteToSettingsFileJson(settings);
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="args">The start arguments.</param>
        protected override void OnStart(string[] args)
        {
            Init();
        }


        protected override void OnStop()
        {
            this._core.Stop();
        }

        /// <summary>
        /// Disposes of the components.
        /// </summary>
        /// <param name="disposing">If disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
