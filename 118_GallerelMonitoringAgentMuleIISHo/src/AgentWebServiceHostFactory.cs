using System;
using Gallerel.MonitoringAgent.Mule;
using Gallerel.Libraries.Agents;

namespace Gallerel.MonitoringAgent.Mule.IISHost
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Description;
    using System.ServiceModel.Web;
    using Gallerel.Libraries.Service.Contracts;
    using Gallerel.Libraries.Service.Models;
    using Gallerel.MonitoringAgent.Mule.Models;

    /// <summary>
    /// Agent WebServiceHost Service Factory provides a way to create a WebServiceHost that is used to host the service.
    /// </summary>
    public class AgentWebServiceHostFactory : ServiceHostFactory
    {
        private readonly WebServiceHost _originalHost;
        private static Core _core;
        private readonly IServiceSettings _settings = new ExtendedServiceSettings() { ServiceName = "Mule", DefaultCacheTime = 30 };

        /// <summary>
        /// Agent WebServiceHost Service Factory provides a way to create a WebServiceHost that is used to host the service.
        /// _core is a static object that is used to host the service.
        /// It will not be instanceated until this factory is created.
        /// </summary>
        public AgentWebServiceHostFactory()
        {
            SettingsModel settingsModel = ServiceApi.ReadFromSettingsFileJson<SettingsModel>();
            // This cast only succeeds because _settings is always initialised as
            // ExtendedServiceSettings.
            ExtendedServiceSettings serviceSettings = (ExtendedServiceSettings)this._settings;

            // The model is upgraded before it is written back, so the settings file always ends up
            // in the latest format after startup.
            settingsModel = Core.RefreshToLatestVersion(settingsModel);
            ServiceApi.WriteToSettingsFileJson(settingsModel);

            ServiceApi.UpdateServiceSettingsFromModel(ref serviceSettings, settingsModel);

            // _core is static, so creating another factory replaces the Core held by earlier
            // instances.
            _core = new Core(ref this._settings, false);
            this._originalHost = _core._webServiceHost;
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // The baseAddresses passed in are ignored, so every activation gets the same host that
            // Core built in the constructor.
            return this._originalHost;
        }
    }
}
