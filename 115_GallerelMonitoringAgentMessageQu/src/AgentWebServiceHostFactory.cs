/*
 * Builds the web service host once per factory. The constructor loads the JSON settings, passes
 * them through Core.RefreshToLatestVersion and writes the result back. It then copies them into
 * _settings and constructs a Core whose host it keeps. CreateServiceHost hands out that stored
 * host.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.IISHost
{
    using System;

    using Gallerel.Libraries.Service.Contracts;
    using Gallerel.MonitoringAgent.MessageQueue.Models;

    public class AgentWebServiceHostFactory : System.ServiceModel.Activation.ServiceHostFactory
    {
        private readonly System.ServiceModel.Web.WebServiceHost _originalHost;

        /// <summary>
        /// Static, so one Core is shared by every factory instance, and each new factory replaces
        /// it.
        /// </summary>
        private static Core _core;

        private IServiceSettings _settings = new ExtendedServiceSettings() { ServiceName = "Message Queue", DefaultCacheTime = 30 };
        
        public AgentWebServiceHostFactory()
        {
            var settings = Libraries.Service.ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
            settings = Core.RefreshToLatestVersion(settings);
            
            Libraries.Service.ServiceApiBase.WriteToSettingsFileJson<SettingsModel>(settings);

            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            AppContext.SetSwitch("Switch.System.IdentityModel.DisableMultipleDNSEntriesInSANCertificate", true);

            ServiceApi.UpdateServiceSettingsFromModel(ref _settings, settings);
            _core = new Core(ref _settings, false);
            this._originalHost = _core._webServiceHost;
        }

        protected override System.ServiceModel.ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // Both arguments are ignored, so every call returns the same host instance.
            return this._originalHost;
        }
    }
}
