using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web.Routing;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Loggers;
using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Settings;

namespace Gallerel.MonitoringAgent.Database.IISHost
{
    /// <summary>
    /// Startup class for IIS.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Application start for IIS.
        /// </summary>
        public static void ApplicationStart()
        {
            // An empty route prefix maps the service to the application's root path, and the
            // factory supplies the host.
            RouteTable.Routes.Add(new ServiceRoute(string.Empty, new AgentWebServiceHostFactory(), typeof(ServiceApi)));
        }
    }

    /// <summary>
    /// Customizes the behavior of <see cref="T:System.ServiceModel.ServiceHostFactory" /> for configuration-based IIS-hosted Gallerel Database Agent.
    /// </summary>
    public class AgentWebServiceHostFactory : ServiceHostFactory
    {
        /// <summary>
        /// The original host created by the Agent Service Core.
        /// </summary>
        private readonly System.ServiceModel.Web.WebServiceHost _originalHost;

        /// <summary>
        /// Core service instance.
        /// </summary>
        private static Core _core;

        /// <summary>
        /// Service settings instance.
        /// </summary>
        private IServiceSettings _settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="AgentWebServiceHostFactory"/> class to create <see cref="T:System.ServiceModel.ServiceHost" /> instances.
        /// </summary>
        public AgentWebServiceHostFactory()
            : base()
        {
            // The factory is constructed once when the route is registered, so settings are loaded
            // and the core is started at application start.
            try
            {
                // Read agent settings from file system
                SettingsModel model = Libraries.Service.ServiceApiBase.ReadFromSettingsFileJson<Models.Settings.SettingsModel>();

                // Base/Default values as default....
                this._settings = new Models.ExtendedServiceSettings()
                {
                    ServiceName = "Database",
                    DefaultCacheTime = 10
                };

                // Starting model version information....
                var originalModelVersion = model.Version;
                // The version is compared with the one read before the refresh, so the settings
                // file is rewritten only when the refresh actually changed the version.
                model = Core.RefreshToLatestVersion(model);

                // Saves updated version settings back to file system
                if (originalModelVersion != model.Version)
                {
                    Libraries.Service.ServiceApiBase.WriteToSettingsFileJson(model);
                }

                // Apply agent settings
                ServiceApi.UpdateServiceSettingsFromModel(this._settings, model);

                // The settings are passed by reference, so the core may replace the instance this
                // factory holds; the host it creates is captured on the next line and later handed
                // out by CreateServiceHost.
                _core = new Core(ref this._settings, false);
                this._originalHost = _core._webServiceHost;
            }
            catch (ConfigurationErrorsException e)
            {
                // Configuration errors are logged and rethrown unchanged, so the route's host
                // activation still fails.
                new Log4NetLogger(ref this._settings, null).LogError("Failed to start the service due to a configuration error", e);
                throw;
            }
            catch (Exception e)
            {
                // If the failure happened before the default settings were assigned, there are no
                // settings for the logger, so the error is wrapped and thrown without logging.
                if (this._settings == null)
                {
                    throw new InvalidOperationException("Service settings could not be initialized.", e);
                }

                new Log4NetLogger(ref this._settings, null).LogError("Failed to start the service due to an error", e);
                throw;
            }
        }

        /// <summary>
        /// Creates a <see cref="T:System.ServiceModel.ServiceHost" /> with specific base addresses.
        /// </summary>
        /// <param name="serviceType">Specifies the type of service to host.</param>
        /// <param name="baseAddresses">The <see cref="T:System.Array" /> of type <see cref="T:System.Uri" /> that contains the base addresses for the service hosted.</param>
        /// <returns>A <see cref="T:System.ServiceModel.ServiceHost" /> for the type of service specified with a specified base address.</returns>
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // The host built by the core in the constructor is returned for every call, so the
            // service type and base addresses supplied by the route are not used to build a new
            // host.
            return this._originalHost;
        }
    }
}
