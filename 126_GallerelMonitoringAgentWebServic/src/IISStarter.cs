/*
 * Hosts the monitoring agent's web service under IIS by registering a route whose host factory
 * builds the service core. The factory constructor loads settings.json, upgrades it to the latest
 * model, writes it back, and copies it into the service settings. It then constructs the core and
 * keeps that core's web host. CreateServiceHost hands back that stored host instead of building a
 * new one. Any error during construction is logged and rethrown.
 */
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.WebServices.Models;

using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web.Routing;

namespace Gallerel.MonitoringAgent.WebServices.IISHost
{
  public class Startup
  {
    public static void ApplicationStart()
    {
      // The empty route prefix places the service at the application root.
      RouteTable.Routes.Add(new ServiceRoute(
                                             "",
                                             new AgentWebServiceHostFactory(),
                                             typeof(ServiceApi)));
    }
  }

  public class AgentWebServiceHostFactory : ServiceHostFactory
  {
    private readonly WebServiceHost _originalHost;
    /// <summary>
    /// Static, so each newly constructed factory replaces the core held here for all instances.
    /// </summary>
    private static Core _core;

    // Private field to store our settings
    private IServiceSettings _settings;

    public AgentWebServiceHostFactory()
    {
      try
      {
        _settings = new ExtendedServiceSettings
        {
          ServiceName = "Web Services",
          DefaultCacheTime = 30
        };

        // Load current model
        var model = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

        // Refresh model if needed (Apply defaults)
        model = Core.RefreshToLatestVersion(model);

        // Save the settings.json back to file, to make sure we respect current model
        ServiceApiBase.WriteToSettingsFileJson(model);

        // Update the service settings from model
        var serviceSettings = (ExtendedServiceSettings)_settings;
        ServiceApi.UpdateServiceSettingsFromModel(ref serviceSettings, model);

        _core = new Core(ref _settings, false);
        _originalHost = _core._webServiceHost;
      }
      catch (ConfigurationErrorsException ex)
      {
        var logHelper = new Log4NetLogger(ref _settings);
        logHelper.LogError("Failed to start the service due to a configuration error", ex);
        // Rethrowing after logging makes the startup failure reach the host instead of leaving a
        // factory with no host.
        throw;
      }
      catch (Exception ex)
      {
        var logHelper = new Log4NetLogger(ref _settings);
        logHelper.LogError("Failed to start the service due to an error", ex);
        throw;
      }
    }

    protected override ServiceHost CreateServiceHost(
                                                     Type serviceType,
                                                     Uri[] baseAddresses)
    {
      // The serviceType and baseAddresses arguments are ignored, so the host's contract and
      // addresses come only from the core built in the constructor.
      return _originalHost;
    }
  }
}
