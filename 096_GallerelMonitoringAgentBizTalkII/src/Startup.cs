using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using System.Web.Routing;
using log4net;

using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.BizTalk;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.IISHosting
{
  using log4net;
  using System;
  using System.Linq;
  using System.ServiceModel;
  using System.ServiceModel.Activation;
  using System.ServiceModel.Web;
  using System.Web;
  using System.Web.Routing;

  using Gallerel.Libraries.Service;
  using Gallerel.Libraries.Service.Contracts;
  using Gallerel.MonitoringAgent.BizTalk;
  using Gallerel.MonitoringAgent.BizTalk.Models;

  /// <summary>
  /// Static app startup code
  /// </summary>
  public static class Startup
  {
    private static readonly ILog _log = LogManager.GetLogger(nameof(Startup));

    /// <summary>
    /// Called when the ASP .NET app starts. Used to create and register all routes
    /// </summary>
    public static void ApplicationStart()
    {
      // An empty route prefix maps the service to the application root, so the host answers at the
      // virtual directory's own address.
      RouteTable.Routes.Add(new ServiceRoute(String.Empty, new AgentWebServiceHostFactory(), typeof(ServiceApi)));          
			
      _log.Info($"Application started...");
    }
  }

  /// <summary>
  /// Wraps original Service Host in Application Pool
  /// </summary>
  public class AgentWebServiceHostFactory : ServiceHostFactory
  {
    private readonly WebServiceHost _originalHost;

    /// <summary>
    /// Initializes a new instance of the <see cref="AgentWebServiceHostFactory"/> class.
    /// </summary>
    public AgentWebServiceHostFactory()
    {
      // A null result throws, so a settings file that cannot be read stops the factory and the
      // service never comes up.
      var settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>() 
                          ?? throw new InvalidOperationException("There is a problem to read the configuration file (Settings.json). This condition is fatal and also prevents the service from starting. Please review the access rights and review the content of the configuration file.");

      /*
       * Set default high availability node name
       */
      if (settingsModel.HighAvailability)
        if (string.IsNullOrWhiteSpace(settingsModel.HighAvailabilityNodeName))
          settingsModel.HighAvailabilityNodeName = System.Environment.MachineName;

      // The settings are built from the high-availability values before the upgrade step runs, so
      // only those values are fixed at this point.
      var settings = new ExtendedServiceSettings(settingsModel.HighAvailability, settingsModel.HighAvailabilityNodeName)
      {
        ServiceName = "BizTalk",

      };

      /*
       * Upgrade the settings to the latest version and save them if they changed
       */
      IServiceSettings iservicesettings = settings;      

      var oldVersion = settingsModel.Version;
      settingsModel = Core.RefreshToLatestVersion(settingsModel);

      // The file is rewritten only when the upgrade changed the version; an unchanged version
      // leaves the file untouched.
      if (oldVersion != settingsModel.Version)
      {
        ServiceApiBase.WriteToSettingsFileJson(settingsModel);
      }

      ServiceApi.UpdateServiceSettingsFromModel(ref iservicesettings, settingsModel);

      // Building the core sets up the web service host as a side effect; the false argument is
      // part of that setup.
      var core = new Core(ref iservicesettings, false); // To trigger web service setup                     
      _originalHost = core._webServiceHost;      
    }

    /// <summary>
    /// Creates service host
    /// </summary>
    /// <param name="serviceType">Type of the service.</param>
    /// <param name="baseAddresses">The base addresses.</param>
    /// <returns></returns>
    protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
    {
      // The same prebuilt host is returned for every call; serviceType and baseAddresses are
      // ignored, so the addresses come from the host the core built.
      return _originalHost;
    }
  }

}
