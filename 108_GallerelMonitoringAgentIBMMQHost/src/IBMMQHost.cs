/*
 * Hosts the IBM MQ monitoring agent as a Windows service. Init reads the JSON settings file and
 * upgrades it to the latest version through the core. It then copies the result into the host's
 * service settings, writes it back and builds the core over those settings. When the UseAzureRelay
 * app setting is "true" in any case, Init also starts a RelayProxy in the background and keeps its
 * cancellation source. OnStop cancels, closes and disposes both before the base stop runs.
 */
using Gallerel.MonitoringAgent.IBMMQ.Models.Settings;

using System;
using System.ComponentModel;
using System.Configuration;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.IBMMQHost
{
    public partial class IBMMQHost : Libraries.Agents.Core.MonitorAgentHostServiceBase
    {
        private Gallerel.MonitoringAgent.IBMMQ.Core _core;

        // Azure Relay v1 proxy
        private RelayProxy _relayProxy;
        private CancellationTokenSource _relayCts;

        public override void Init()
        {
            try
            {
                // TLS
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

                // Load + upgrade settings
                var automonitoringSettings = Libraries.Service.ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
                // The upgraded model replaces the one read from disk, so both the service settings
                // and the file written below receive the upgraded form.
                automonitoringSettings = Gallerel.MonitoringAgent.IBMMQ.Core.RefreshToLatestVersion(automonitoringSettings);

                // Apply
                var _settings_ = (ExtendedServiceSettings)(object)_settings;
                // The cast through object lets the field be viewed as ExtendedServiceSettings so
                // it can be passed by ref and filled from the model.
                Gallerel.MonitoringAgent.IBMMQ.ServiceApi.UpdateServiceSettingsFromModel(ref _settings_, automonitoringSettings);
                // Writing the upgraded model back means the next read of the settings file returns
                // the already upgraded version.
                Libraries.Service.ServiceApiBase.WriteToSettingsFileJson<SettingsModel>(automonitoringSettings);

                // Core
                _core = new Gallerel.MonitoringAgent.IBMMQ.Core(ref _settings, true);

                // Azure Relay v1 proxy (opt-in via UseAzureRelay = true)
                var useRelay = ConfigurationManager.AppSettings["UseAzureRelay"];

                // A missing key or any value other than "true" (ignoring case) leaves the relay
                // off, with _relayProxy and _relayCts still null.
                if (!string.IsNullOrWhiteSpace(useRelay) &&
                    useRelay.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    _relayCts = new CancellationTokenSource();
                    // The constructor reads the relay app settings and throws when required ones
                    // are missing; it runs here, outside the background task, so such an error
                    // reaches the outer catch and fails Init.
                    _relayProxy = new RelayProxy();

                    // The open runs as a discarded task, so Init returns without waiting for the
                    // relay connection; a failed open is only logged and the service keeps running
                    // without the proxy.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await _relayProxy.OpenAsync(_relayCts.Token).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            // Keep service up even if Relay fails to connect
                            LogError("Failed to start Azure Relay proxy", ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogError("Error while starting up the host.", ex);
                // Rethrowing makes startup fail visibly; in console mode Main catches and prints
                // it.
                throw;
            }
        }

        protected override void OnStop()
        {
            // Stop Azure Relay v1 proxy
            try
            {
                // Cancelling first aborts an open that may still be in progress before the
                // listener is closed.
                _relayCts?.Cancel();

                if (_relayProxy != null)
                {
                    // OnStop is synchronous, so the close is waited on here; Dispose afterwards
                    // attempts its own close of the listener and logs rather than throws if that
                    // fails.
                    _relayProxy.CloseAsync().GetAwaiter().GetResult();
                    _relayProxy.Dispose();
                    _relayProxy = null;
                }

                _relayCts?.Dispose();
                _relayCts = null;
            }
            catch
            {
                // Never block shutdown
            }

            // The base stop runs even when relay teardown failed, because the catch above swallows
            // every exception.
            base.OnStop();
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
