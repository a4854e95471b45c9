/*
 * Runs the monitoring work as a Windows service that loads its settings from a JSON settings file
 * before it builds a Core. Init reads the file into a SettingsModel, upgrades it with
 * Core.RefreashToLatestVersion and writes it back only if the version changed. It then copies the
 * model into the service settings and builds Core from them. OnStart calls Init and OnStop stops
 * that Core. The static SetEnvironment edits the same file without creating a service instance.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.MonitoringAgent.LogicApps;
using Gallerel.MonitoringAgent.LogicApps.Models;

namespace Gallerel.MonitoringAgent.LogicAppsHost
{
    /// <summary>
    /// LogicAppsHost
    /// </summary>
    public class LogicAppsHost : SimpleServiceBase
    {
        /// <summary>
        /// Created at the end of Init and stopped in OnStop, so OnStop relies on Init having
        /// completed.
        /// </summary>
        private Core _core;
        private ExtendedServiceSettings _extendedSettings;
        /// <summary>
        /// After Init it holds the same object as _extendedSettings, seen through the interface
        /// that Core and the logger take.
        /// </summary>
        private IServiceSettings _settings;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public LogicAppsHost() : base("Logic Apps")
        {
            InitializeComponent();
        }

        /// <summary>
        /// Init
        /// </summary>
        public override void Init()
        {
            try
            {
                _extendedSettings = new ExtendedServiceSettings {ServiceName = ServiceName};
                // Set before the file is read so that the catch blocks can pass settings to
                // Log4NetLogger even when reading or upgrading fails.
                _settings = _extendedSettings;

                var settings =
                    Gallerel.Libraries.Service.ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

                // Taken before the upgrade so the check below can tell whether
                // RefreashToLatestVersion changed the model.
                var previousVersion = settings.Version;

                settings = Core.RefreashToLatestVersion(settings);

                // The file is rewritten only when the version moved, so an already current file is
                // left untouched.
                if (previousVersion != settings.Version)
                    Gallerel.Libraries.Service.ServiceApiBase.WriteToSettingsFileJson(settings);

                ServiceApi.UpdateServiceSettingsFromModel(ref _extendedSettings, settings);

                // Built last, after the settings object has been filled from the upgraded model.
                _core = new Core(ref _settings);
            }
            catch (System.Configuration.ConfigurationErrorsException cee)
            {
                var logger = new Log4NetLogger(ref _settings);
                logger.LogError("Failed to start the service due to a configuration error", cee);
                // Rethrown after logging, so the start fails with the original stack trace;
                // configuration errors differ from other errors only in the logged message.
                throw;
            }
            catch (Exception e)
            {
                var logger = new Log4NetLogger(ref _settings);
                logger.LogError("Failed to start the service due to a error", e);
                throw;
            }
        }

        /// <summary>
        /// Set Active Environment
        /// </summary>
        /// <param name="environment"></param>
        public static void SetEnvironment(string environment)
        {
            // Reads the whole model, changes only Environment and writes the whole model back, so
            // every other setting keeps its stored value.
            var settings =
                Gallerel.Libraries.Service.ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

            settings.Environment = environment;

            Gallerel.Libraries.Service.ServiceApiBase.WriteToSettingsFileJson(settings);
        }

        /// <summary>
        /// OnStart
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            Init();
        }

        /// <summary>
        /// OnStop
        /// </summary>
        protected override void OnStop()
        {
            _core.Stop();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit Dispose, not from the finalizer path.
            if (disposing && components != null)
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
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
