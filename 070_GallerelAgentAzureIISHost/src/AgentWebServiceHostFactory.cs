/*
 * Builds the agent when the factory is constructed and hands the agent's own ready-made WCF web
 * host to the hosting environment, so requests reach the host the agent configured itself.
 */
using Gallerel.Agent.Azure.Models;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;

namespace Gallerel.Agent.Azure.IISHost
{
    public class AgentWebServiceHostFactory : ServiceHostFactory
    {
        private readonly WebServiceHost _originalHost;
        private static Core _core;

        public AgentWebServiceHostFactory()
        {
            // Read Settings and Start Agent 
            IServiceSettings serviceSettings = new ExtendedServiceSettings
            {
                ServiceName = "Azure"
            ,
                DefaultCacheTime = 30
            };

            // Settings are loaded, brought to the latest version, saved back and only then copied
            // into serviceSettings, so Core is built with those values rather than the hard-coded
            // defaults above.
            var settings = ServiceApi.ReadFromSettingsFileJson<SettingsModel>();
            settings = ServiceApi.RefreshToLatestVersion(settings);
            ServiceApi.WriteToSettingsFileJson<SettingsModel>(settings);
            ServiceApi.UpdateServiceSettingsFromModel(ref serviceSettings, settings);

            _core = new Core(ref serviceSettings, false);

            _originalHost = _core._webServiceHost;
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // Both arguments are ignored, and every call returns the one host instance taken from
            // Core.
            return _originalHost;
        }
    }
}
