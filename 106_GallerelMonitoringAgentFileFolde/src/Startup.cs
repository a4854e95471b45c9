/*
 * Registers a WCF route at the site root whose host factory reads settings from a JSON file,
 * writes them back refreshed, and builds a Core from them. CreateServiceHost then returns the web
 * host Core created rather than building a new one, so ApplicationStart must run first for the
 * route to exist.
 */
using System;
using System.Web.Routing;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.FileFolder.Models;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;
using Gallerel.MonitoringAgent.FileFolder;

namespace Gallerel.MonitoringAgent.FileFolder.IISHost
{
    public class Startup
    {
        public static void ApplicationStart()
        {
            RouteTable.Routes.Add(new ServiceRoute("", new AgentWebServiceHostFactory(), typeof(ServiceApi)));
        }
    }

    public class AgentWebServiceHostFactory : ServiceHostFactory
    {
        private readonly WebServiceHost _originalHost;
        /// <summary>
        /// Static, so each new factory instance replaces the Core held here.
        /// </summary>
        private static Core _core;
        Gallerel.Libraries.Service.Contracts.IServiceSettings settings = new ExtendedServiceSettings() { ServiceName = "File Folder", DefaultCacheTime = 30 };
        public AgentWebServiceHostFactory()
        {
            settings.EnableDebugOutput = (ServiceApi.ReadFromSettingsFileJson<SettingsModel>()).Debug;
            settings.Environment = (ServiceApi.ReadFromSettingsFileJson<SettingsModel>()).Environment;


            // The refreshed settings are saved before Core is constructed.
            ServiceApi.WriteToSettingsFileJson<SettingsModel>(ServiceApi.RefreshToLatestVersion(ServiceApi.ReadFromSettingsFileJson<SettingsModel>()));

            _core = new Core(ref settings, false);

            //This is the REST-API WebHost
            _originalHost = _core._webServiceHost;
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // serviceType and baseAddresses are ignored.
            return _originalHost;
        }
    }
}
