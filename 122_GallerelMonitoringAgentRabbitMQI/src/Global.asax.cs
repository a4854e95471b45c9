/*
 * On application start, registers a service route at the site root whose factory builds the
 * RabbitMQ agent core and hands its ready-made web service host to WCF. The factory loads the JSON
 * settings, upgrades them, saves them back and copies them into service settings before the core
 * is created.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Routing;

using System.ServiceModel.Activation;

using System.ServiceModel;
using System.ServiceModel.Description;

using System.ServiceModel.Web;
using System.Web.SessionState;
using System.Web.UI;

using Gallerel.MonitoringAgent.RabbitMQ;
using Gallerel.Libraries.Service;

namespace Gallerel.MonitoringAgent.RabbitMQ.IISHost
{
    public class Global: System.Web.HttpApplication
    {

        protected void Application_Start(object sender, EventArgs e)
        {
            Startup.ApplicationStart();
        }

    }


    public class Startup
    {
        public static void ApplicationStart()
        {
            // An empty prefix maps the service at the application root.
            RouteTable.Routes.Add(new ServiceRoute("", new AgentWebServiceHostFactory(), typeof(ServiceApi)));
        }
    }


    public class AgentWebServiceHostFactory : ServiceHostFactory
    {
        private readonly WebServiceHost _originalHost;

        /// <summary>
        /// Static, so each factory construction replaces the shared core.
        /// </summary>
        private static Core _core;

        private readonly Gallerel.Libraries.Service.Contracts.IServiceSettings _settings;

        public AgentWebServiceHostFactory()
        {

            this._settings = new Gallerel.Libraries.Service.Models.ServiceSettings { ServiceName = "RabbitMQ", DefaultCacheTime = 30 };

            //Get settings from file
            var model = ServiceApiBase.ReadFromSettingsFileJson<Gallerel.MonitoringAgent.RabbitMQ.Models.Settings.SettingsModel>();

            model = ServiceApi.RefreshToLatestVersion(model);

            // Saving after the upgrade keeps the settings file in the latest format.
            ServiceApiBase.WriteToSettingsFileJson<Gallerel.MonitoringAgent.RabbitMQ.Models.Settings.SettingsModel>(model);


            // This must run before the core is built, since the core takes these settings by ref.
            ServiceApi.UpdateServiceSettingsFromModel(ref this._settings, model);

            _core = new Core(ref this._settings, false);
            this._originalHost = ((Gallerel.Libraries.Agents.MonitorAgentWorkItemControllerServiceCore)_core)._webServiceHost;
        }

        protected override System.ServiceModel.ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // The requested type and addresses are ignored; every call returns the core's existing
            // host.
            return this._originalHost;
        }

    }
}
