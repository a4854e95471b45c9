namespace Gallerel.MonitoringAgent.IBMMQ.IISHost
{
    using System;
    using System.Net;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Web;

    using Gallerel.Libraries.Service;
    using Gallerel.Libraries.Service.Contracts;

    using Gallerel.MonitoringAgent.IBMMQ.Models.Settings;


    public class AgentWebServiceHostFactory : ServiceHostFactory
    {
        private readonly WebServiceHost _originalHost;
        /// <summary>
        /// Static, so a second factory instance replaces the Core created by an earlier one.
        /// </summary>
        private static Core _core;
        public readonly IServiceSettings serviceSettings;

        public AgentWebServiceHostFactory()
        {
            // Process-wide setting: it changes outgoing connections for the whole application, not
            // just this service.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var defaultSettings = new ExtendedServiceSettings();
            
            defaultSettings.ServiceName = "IBMMQ"; 
            defaultSettings.DefaultCacheTime = 30d;
            serviceSettings = defaultSettings;

            // Make sure to refresh the settings file for important changes. 
            var fileSettings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

            // Update settings file if not correct
            fileSettings = Core.RefreshToLatestVersion(fileSettings);
            
            // Update serviceSettings with values from the settings file. Values that are settable.
            var extendedServiceSettings = (ExtendedServiceSettings) serviceSettings;
            // This cast cannot fail because serviceSettings was assigned an
            // ExtendedServiceSettings above.
            ServiceApi.UpdateServiceSettingsFromModel(ref extendedServiceSettings, fileSettings);

            // Saving the file, just to be safe.
            ServiceApiBase.WriteToSettingsFileJson<SettingsModel>(fileSettings);

            // Initialize Core and MonitorAgent Service Stuff.
            _core = new Core(ref serviceSettings, false);
            _originalHost = _core._webServiceHost;
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // Ignores serviceType and baseAddresses and returns the one host built in the
            // constructor, so every activation through this route gets the same WebServiceHost
            // instance.
            return _originalHost;
        }

    }
}
