/*
 * Registers a WCF route at the site root whose host factory reads Settings.json, passes it through
 * ServiceApi.RefreshToLatestVersion, copies it into the service settings and builds a Core. The
 * factory then hands out the web service host that Core created, instead of building one from the
 * requested type and addresses.
 */
using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Service;
using Gallerel.MonitoringAgent.LogFileParser.Models;
using Gallerel.MonitoringAgent.LogFileParser.Models.Settings;
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web.Routing;

namespace Gallerel.MonitoringAgent.LogFileParser.IISHost
{
    public class Startup
    {
        public static void ApplicationStart()
        {
            // The empty route prefix maps ServiceApi onto the application's root path.
            RouteTable.Routes.Add(new ServiceRoute(string.Empty, new AgentWebServiceHostFactory(), typeof(ServiceApi)));
        }
    }
    public class AgentWebServiceHostFactory : ServiceHostFactory
    {
        #region Fields

        private readonly WebServiceHost _originalHost;
        /// <summary>
        /// This field is static, so each new factory instance replaces the Core shared by all
        /// instances.
        /// </summary>
        private static Core _core;
        private readonly Gallerel.Libraries.Service.Contracts.IServiceSettings iServiceSettings = new ExtendedServiceSettings()
        {
            ServiceName = "Log File Parser",
            DefaultCacheTime = 30
        };

        #endregion

        public AgentWebServiceHostFactory()
        {
            var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

            if (settings == null)
            {
                throw new Exception("There is a problem to read the configuration file (Settings.json). This condition is fatal and also prevents the service from starting. Please review the access rights and review the content of the configuration file.");
            }

            // The old version is kept so the file is rewritten only when the refresh changed the
            // version.
            string previousVersion = settings.Version;
            settings = ServiceApi.RefreshToLatestVersion(settings);
            ServiceApi.UpdateServiceSettingsFromModel(ref this.iServiceSettings, settings);

            if (previousVersion != settings.Version)
            {
                ServiceApiBase.WriteToSettingsFileJson<SettingsModel>(settings);
            }

            // Create "Runner" for service.
            _core = new Core(ref this.iServiceSettings, false);

            // Replace original Host.
            _originalHost = _core._webServiceHost;
        }

        /// <summary>
        /// serviceType and baseAddresses are ignored, and every call returns the host built in the
        /// constructor.
        /// </summary>
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            return _originalHost;
        }
    }
}
