using System.ServiceModel.Activation;

using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.NonEvents.Models;

namespace Gallerel.MonitoringAgent.NonEvents.IISHost;

/// <summary>
/// Hosting the agent Non-Events in IIS as an ordinary WebService.
/// </summary>
public class Startup
{
    /// <summary>
    /// Applications the start.
    /// </summary>
    public static void ApplicationStart()
    {
        System.AppContext.SetSwitch("Switch.Microsoft.Data.SqlClient.UseManagedNetworkingOnWindows", true);

        // An empty route prefix serves the service on the site's root route.
        System.Web.Routing.RouteTable.Routes.Add(new ServiceRoute(string.Empty, new AgentWebServiceHostFactory(), typeof(ServiceApi)));
    }
}

public class AgentWebServiceHostFactory : ServiceHostFactory
{
    private readonly System.ServiceModel.Web.WebServiceHost _originalHost = null;
    private static Core _core;

    /// <summary>
    /// Initializes a new instance of the <see cref="AgentWebServiceHostFactory"/> class.
    /// </summary>
    public AgentWebServiceHostFactory() : base()
    {
        // Read configuration
        var config = new ExtendedServiceSettings()
        {
            ServiceName = "Non-Events",
            DefaultCacheTime = 30
        };

        // The settings file is read, upgraded to the current version and written back before the
        // core starts, so the core always sees the upgraded settings.
        var settingsModel = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

        // Update ISettingsModel to latest version
        settingsModel = ServiceApi.RefreshToLatestVersion(settingsModel);

        // Update ServiceSettings from SettingsModel
        ServiceApi.UpdateServiceSettingsFromModel(ref config, settingsModel);

        // Save changes
        ServiceApiBase.WriteToSettingsFileJson<SettingsModel>(settingsModel);

        // Initializes the core process.
        IServiceSettings serviceSettings = config;
        // The core is kept in a static field, so each new factory instance replaces the core built
        // by the previous one.
        _core = new Core(ref serviceSettings, false);

        // Hijack the ServiceHost
        _originalHost = _core._webServiceHost;
    }

    /// <summary>
    /// Ignores serviceType and baseAddresses and hands back the host the core already built, so the
    /// route is served by the core's own host. The same instance is returned on every call.
    /// </summary>
    protected override System.ServiceModel.ServiceHost CreateServiceHost(System.Type serviceType, System.Uri[] baseAddresses)
    {
        // Here we can hijack the ServiceHost
        return _originalHost;
    }
}
