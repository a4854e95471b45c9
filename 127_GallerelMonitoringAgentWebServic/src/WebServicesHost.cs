/*
 * Runs the monitoring agent's web services as a service. On start, Init reads the JSON settings
 * file, upgrades it with Core.RefreshToLatestVersion, writes it back, copies it into the service
 * settings and then builds Core. On stop, Core is stopped. Errors in Init are logged and rethrown.
 */
using System;
using System.Configuration;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.WebServices;
using Gallerel.MonitoringAgent.WebServices.Models;

namespace Gallerel.MonitoringAgent.WebServicesHost {
  public partial class WebServicesHost : SimpleServiceBase {
    private Core _core;
    private IServiceSettings _settings;

    public WebServicesHost() : base("Web Services") {
      InitializeComponent();
    }

    public override void Init() {
      try {
        _settings = new ExtendedServiceSettings { ServiceName = ServiceName };

        var settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
        settingsModel = Core.RefreshToLatestVersion(settingsModel);
        // The upgraded model is written back so the file on disk matches what the service runs
        // with.
        ServiceApiBase.WriteToSettingsFileJson(settingsModel);

        // The cast holds because _settings was just assigned an ExtendedServiceSettings, and the
        // ref parameter needs a variable of that exact type.
        var settings = (ExtendedServiceSettings) _settings;
        ServiceApi.UpdateServiceSettingsFromModel(ref settings, settingsModel);

        _core = new Core(ref _settings, true);
      }
      catch (ConfigurationErrorsException ex) {
        new Log4NetLogger(ref _settings, null).LogError("Failed to start the service due to a configuration error", ex);

        // Rethrowing makes the start fail, so the service does not run without a Core.
        throw;
      }
      catch (Exception ex) {
        new Log4NetLogger(ref _settings, null).LogError("Failed to start the service due to an error", ex);

        throw;
      }
    }

    #region Implement OnStart() and OnStop()

    protected override void OnStart(string[] args) {
      Init();
    }

    protected override void OnStop() {
      // Relies on OnStart having completed Init so that _core is set.
      _core.Stop();
    }

    /// <summary>
    /// Changes only the Environment value in the settings file and leaves the running service's
    /// settings alone.
    /// </summary>
    internal static void SetEnvironment(string environment) {
      var settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
      settingsModel.Environment = environment;
      ServiceApiBase.WriteToSettingsFileJson(settingsModel);
    }

    #endregion
  }
}
