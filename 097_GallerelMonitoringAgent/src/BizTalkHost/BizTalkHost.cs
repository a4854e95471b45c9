/*
 * Runs the BizTalk monitoring agent as a Windows service on top of SimpleServiceBase. OnStart
 * calls Init, which loads Settings.json, upgrades it and saves it only when the upgrade changes
 * its version, then builds the shared _settings and the Core. If the UseAzureRelay app setting is
 * "true", Init also opens a relay proxy on a background task. OnStop tears down in a fixed order:
 * cancel the relay token, close and dispose the proxy, dispose the token source, then stop Core.
 * Each teardown and logging step catches its own exceptions, so one failing step does not skip the
 * rest.
 */
using System;
using System.Configuration;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.MonitoringAgent.BizTalk;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalkHost;

/// <summary>
/// Start Stop Restart BizTalk Monitoring Agent
/// </summary>
public class BizTalkHost : SimpleServiceBase
{
    #region Private Fields

    private Core _core;
    /// <summary>
    /// Passed by ref to ServiceApi, Core and every Log4NetLogger. It stays null until
    /// InitializeSettings assigns it, which is why the logging helpers check it first.
    /// </summary>
    private IServiceSettings _settings;
    private RelayProxy _relayProxy;
    /// <summary>
    /// Cancelled in OnStop to end a still-running OpenAsync. It is null when the relay is disabled
    /// or after teardown.
    /// </summary>
    private CancellationTokenSource _relayCts;
    private System.ComponentModel.IContainer components;

    #endregion

    public BizTalkHost() : base("BizTalk") => InitializeComponent();

    public override void Init()
    {
        try
        {
            InitializeSettings();
            StartAzureRelayIfEnabled();
        }
        catch (ConfigurationErrorsException ex)
        {
            // Configuration errors get their own log message and are then rethrown, so the service
            // fails to start.
            new Log4NetLogger(ref _settings).LogError("Failed to start the service due to a configuration error", ex);
            throw;
        }
        catch (Exception ex)
        {
            // LogInitializationError falls back to Trace when _settings was never assigned, for
            // example when Settings.json could not be read.
            LogInitializationError(ex);
            throw;
        }
    }

    private void InitializeSettings()
    {
        var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

        if (settings == null)
        {
            throw new InvalidOperationException("There is a problem to read the configuration file (Settings.json). This condition is fatal and also prevents the service from starting. Please review the access rights and review the content of the configuration file.");
        }

        // HighAvailabilityNodeName is required for HA agents to correctly identify themselves for endpoint syncing
        // Defaults to machine name if not specified in Settings.json
        if (settings.HighAvailability && string.IsNullOrWhiteSpace(settings.HighAvailabilityNodeName))
        {
            settings.HighAvailabilityNodeName = Environment.MachineName;
        }

        // Map to ExtendedServiceSettings for Core
        _settings = new ExtendedServiceSettings(settings.HighAvailability, settings.HighAvailabilityNodeName)
        {
            ServiceName = ServiceName
        };

        // Store the original version before upgrade check
        var originalVersion = settings.Version;

        // Perform upgrades
        settings = Core.RefreshToLatestVersion(settings);

        // Save settings back if they were upgraded
        if (originalVersion != settings.Version)
        {
            ServiceApiBase.WriteToSettingsFileJson(settings);
        }

        // Copies the upgraded model's values into _settings. This must run before Core is
        // constructed, because Core takes the same settings by ref.
        ServiceApi.UpdateServiceSettingsFromModel(ref _settings, settings);
        _core = new Core(ref _settings, true);
    }

    private void StartAzureRelayIfEnabled()
    {
        var useAzureRelay = ConfigurationManager.AppSettings["UseAzureRelay"];
        // A missing key or any value other than "true" (case-insensitive) leaves the relay off and
        // _relayProxy null, so the stop steps skip it.
        if (string.IsNullOrWhiteSpace(useAzureRelay) || !useAzureRelay.Equals("true", StringComparison.OrdinalIgnoreCase)) return;

        _relayCts = new CancellationTokenSource();
        _relayProxy = new RelayProxy();

        // Init returns without waiting for the relay to open. An open failure is only logged and
        // does not stop the service.
        _ = Task.Run(async () =>
        {
            try
            {
                await _relayProxy.OpenAsync(_relayCts.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                TryLogRelayError(ex);
            }
        });
    }

    /// <summary>
    /// Runs inside the discarded background task, so it catches logger failures itself rather than
    /// let them escape unobserved.
    /// </summary>
    private void TryLogRelayError(Exception ex)
    {
        try
        {
            new Log4NetLogger(ref _settings).LogError("Failed to start Azure Relay proxy", ex);
        }
        catch (Exception)
        {
            // swallow logging errors
        }
    }

    private void LogInitializationError(Exception ex)
    {
        if (_settings != null)
            new Log4NetLogger(ref _settings).LogError("Failed to start the service due to an error", ex);
        else
            System.Diagnostics.Trace.TraceError("Failed to start the service due to an error. The error prevents logging to file.");
    }

    /// <summary>
    /// Changes the Installed Environment after the Installation.
    /// </summary>
    public static void SetEnvironment(string environment)
    {
        // Static, so it works without a running service instance. Only Environment is changed
        // before the file is written back.
        var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
        if (settings == null)
        {
            throw new InvalidOperationException("There is a problem to read the configuration file (Settings.json). This condition is fatal and also prevents the service from starting. Please review the access rights and review the content of the configuration file.");
        }

        settings.Environment = environment;
        ServiceApiBase.WriteToSettingsFileJson(settings);
    }

    protected override void OnStart(string[] args) => Init();

    protected override void OnStop()
    {
        // The relay is shut down before Core is stopped.
        StopAzureRelayProxy();
        StopCore();
    }

    private void StopAzureRelayProxy()
    {
        // Cancelling first aborts a pending OpenAsync. The token source is disposed last because
        // the background task may still read its Token.
        CancelRelayTokenSource();
        CloseAndDisposeRelayProxy();
        DisposeRelayTokenSource();
    }

    private void CancelRelayTokenSource()
    {
        try
        {
            _relayCts?.Cancel();
        }
        catch (Exception ex)
        {
            TryLogError("Error cancelling relay cancellation token", ex);
        }
    }

    private void CloseAndDisposeRelayProxy()
    {
        if (_relayProxy == null) return;

        try
        {
            // Closing is bounded to 10 seconds. A cancelled close is logged as a warning rather
            // than an error.
            using var closeCts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // Blocks OnStop synchronously until the close finishes or the timeout cancels it.
            _relayProxy.CloseAsync(closeCts.Token).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException)
        {
            TryLogWarning("Timed out while closing Azure Relay proxy");
        }
        catch (Exception ex)
        {
            TryLogError("Error closing Azure Relay proxy", ex);
        }

        try
        {
            _relayProxy.Dispose();
        }
        catch (Exception ex)
        {
            TryLogError("Error disposing Azure Relay proxy", ex);
        }
        finally
        {
            // Cleared even if Dispose throws, so a repeated stop skips the proxy.
            _relayProxy = null;
        }
    }

    private void DisposeRelayTokenSource()
    {
        try
        {
            _relayCts?.Dispose();
        }
        catch (Exception ex)
        {
            TryLogError("Error disposing relay cancellation token source", ex);
        }
        finally
        {
            _relayCts = null;
        }
    }

    private void StopCore()
    {
        try
        {
            // Core is null when Init failed before constructing it.
            _core?.Stop();
        }
        catch (Exception ex)
        {
            TryLogError("Error stopping core", ex);
        }
    }

    /// <summary>
    /// Messages are silently dropped while _settings is null, and exceptions from the logger are
    /// swallowed.
    /// </summary>
    private void TryLogWarning(string message)
    {
        try
        {
            if (_settings != null)
                new Log4NetLogger(ref _settings).LogWarning(message);
        }
        catch (Exception) { }
    }

    private void TryLogError(string message, Exception ex)
    {
        try
        {
            if (_settings != null)
                new Log4NetLogger(ref _settings).LogError(message, ex);
        }
        catch (Exception) { }
    }

    #region Dispose

    /// <summary>
    /// Only releases the container created in InitializeComponent. The relay and Core are released
    /// in OnStop, not here.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components?.Dispose();
        }

        base.Dispose(disposing);
    }

    #endregion

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
    }
}
