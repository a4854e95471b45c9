/*
 * Builds one WCF web host when the factory is constructed and returns it whenever a host is
 * requested. The constructor reads the JSON settings file, passes it through
 * Core.RefreshToLatestVersion, writes the result back, and copies it into the extended settings.
 * It then builds Core from those settings and keeps Core's host.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.MonitoringAgent.WindowsServer.IISHost
{
    /// <summary>
    /// AgentWebServiceHostFactory
    /// </summary>
    public class AgentWebServiceHostFactory : ServiceHostFactory
    {
        private readonly WebServiceHost _originalHost;
        /// <summary>
        /// Static, so each new factory replaces the shared Core instance.
        /// </summary>
        private static Core _core;
        private readonly IServiceSettings _iServiceSettings;

        /// <summary>
        /// AgentWebServiceHostFactory
        /// </summary>
        public AgentWebServiceHostFactory()
        {
            _iServiceSettings = new ExtendedServiceSettings
            {
                ServiceName = ServiceManager.ServiceName,
                DefaultCacheTime = 30
            };

            var serviceSetting = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
            serviceSetting = Core.RefreshToLatestVersion(serviceSetting);
            ServiceApiBase.WriteToSettingsFileJson(serviceSetting);

            // The cast succeeds because the field was created as ExtendedServiceSettings above.
            var iServiceSettingsConverted = (ExtendedServiceSettings)_iServiceSettings;
            
            Core.UpdateServiceSettingsFromModel(ref iServiceSettingsConverted, serviceSetting);

            _core = new Core(ref _iServiceSettings);
            _originalHost = _core._webServiceHost;
        }

        /// <summary>
        /// CreateServiceHost
        /// </summary>
        /// <param name="serviceType"></param>
        /// <param name="baseAddresses"></param>
        /// <returns>Service Host</returns>
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // Ignores both arguments; every call returns the same host instance.
            return _originalHost;
        }
    }
}
