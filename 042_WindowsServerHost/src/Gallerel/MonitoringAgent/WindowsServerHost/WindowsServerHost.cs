/*
 * Hosts the monitoring agent core as a Windows service and runs an optional Azure Relay proxy
 * beside it. Init upgrades the JSON settings file, builds the Core from it and, when UseAzureRelay
 * is true, creates a RelayProxy and starts opening it in the background. OnStart only calls Init,
 * while OnStop shuts the relay down before stopping the Core. SetEnvironment edits the same
 * settings file without starting anything.
 */
using System;
using System.Configuration;
using System.ServiceProcess;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.MonitoringAgent.WindowsServer;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.WindowsServer.Models;


namespace Gallerel.MonitoringAgent.WindowsServerHost
{
    public class WindowsServerHost : SimpleServiceBase
    {
        private Core _core;
        private IServiceSettings _settings;
        private RelayProxy _relayProxy;
        private System.Threading.CancellationTokenSource _relayCts;

        public WindowsServerHost()
            : base("Windows Server")
        {
            InitializeComponent();
        }

        public override void Init()
        {
            try
            {
                _settings = new ExtendedServiceSettings
                {
                    ServiceName = this.ServiceName
                };

                // This guy is responsible for updating the json settings file
                SettingsModel settingsModel = ServiceApiBase
                    .ReadFromSettingsFileJson<SettingsModel>();
                // The model is upgraded and written back before Core is built, so the file on disk
                // and the settings Core receives come from the same refreshed model.
                settingsModel = Core.RefreshToLatestVersion(settingsModel);
                ServiceApiBase.WriteToSettingsFileJson(settingsModel);

                // The cast holds because _settings was created as ExtendedServiceSettings just
                // above.
                ExtendedServiceSettings extendedSettings = (ExtendedServiceSettings)_settings;
                Core.UpdateServiceSettingsFromModel(
                    ref extendedSettings, settingsModel);

                _core = new Core(ref _settings, true);

                // Optional Azure Relay proxy host
                var useRelay = ConfigurationManager.AppSettings["UseAzureRelay"];
                // A missing or non-boolean value leaves the relay off; bool.TryParse accepts
                // "true" in any casing.
                if (bool.TryParse(useRelay, out var enableRelay) && enableRelay)
                {
                    // A RelayProxy configuration error is thrown here synchronously and reaches
                    // the catch below, failing startup.
                    _relayProxy = new RelayProxy();
                    _relayCts = new System.Threading.CancellationTokenSource();
                    // Init does not wait for the listener to open; a fault is only logged and the
                    // service keeps running without the relay.
                    _ = System.Threading.Tasks.Task.Run(() => _relayProxy.OpenAsync(_relayCts.Token))
                        .ContinueWith(t => new Log4NetLogger(ref _settings, null)
                                .LogError("Cannot open the Azure Relay listener", t.Exception),
                            System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                // Both handlers rethrow after logging so the failure reaches the caller, either
                // ServiceBase or the console path in Service.Main.
                new Log4NetLogger(ref _settings, null)
                    .LogError("Cannot start the service due to a configuration error", ex);
                throw;
            }
            catch (Exception ex)
            {
                new Log4NetLogger(ref _settings, null)
                    .LogError("Cannot start the service due to an error", ex);
                throw;
            }

        }

        /// <summary>
        /// Rewrites only the Environment value in the JSON settings file; being static, it can be
        /// called from the console without creating a service.
        /// </summary>
        public static void SetEnvironment(string environment)
        {
            // This guy is responsible for updating the json settings file
            SettingsModel settingsModel = ServiceApiBase
                .ReadFromSettingsFileJson<SettingsModel>();

            settingsModel.Environment = environment;
            ServiceApiBase.WriteToSettingsFileJson(settingsModel);
        }

        protected override void OnStart(string[] args)
        {
            Init();
        }

        protected override void OnStop()
        {
            try
            {
                // The relay is closed before Core stops, and any exception here is swallowed so
                // that _core.Stop still runs.
                _relayCts?.Cancel();
                _relayProxy?.CloseAsync().GetAwaiter().GetResult();
                _relayProxy?.Dispose();
            }
            catch { }
            _core.Stop();
        }

        /// <summary> Clean up any resources being used.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> Required designer variable. </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> Required method to support the Designer. </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
