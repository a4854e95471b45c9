/*
 * Hosts the message queue monitoring agent as a Windows service built on
 * MonitorAgentHostServiceBase. The constructor gives the base class a name, the ServiceApi type
 * and initial settings read from the JSON settings file. Init then replaces those settings with an
 * ExtendedServiceSettings, upgrades and rewrites the settings file, applies process-wide network
 * switches and builds the Core. OnStart runs Init, and OnStop stops the Core that Init created.
 */
namespace Gallerel.MonitoringAgent.MessageQueueHost
{
    using Gallerel.MonitoringAgent.MessageQueue;
    using Gallerel.MonitoringAgent.MessageQueue.Models;
    using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
    using Gallerel.Libraries.Service;
    using Gallerel.Libraries.Service.Models;
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Net;
    using System.ServiceProcess;
    using Gallerel.Libraries.Agents.Core;
    using System.Linq;
    using Gallerel.Libraries.Agents;

    public class MessageQueueHost : MonitorAgentHostServiceBase
    {
        /// <summary>
        /// Assigned at the end of Init; OnStop calls Stop on it.
        /// </summary>
        private Core _core;
        private IContainer components;
        private ServiceController serviceController1;

        /// <summary>
        /// The debug flag comes from the remote configuration model and the environment from the
        /// main settings model, both read from the same JSON settings file when the host is
        /// constructed.
        /// </summary>
        public MessageQueueHost() : base("Message Queue", typeof(ServiceApi), new ServiceSettings
            {
                EnableDebugOutput = ServiceApiBase.ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>().Debug,
                Environment = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>().Environment,
                DefaultCacheTime = 10
            })
        {
            InitializeComponent();
        }

        public override void Init()
        {
            try
            {
                // Only the service name is kept from the settings the base constructor received;
                // UpdateServiceSettingsFromModel fills in the rest from the file below.
                _settings = new ExtendedServiceSettings()
                {
                   ServiceName = _settings.ServiceName 
                };
                
                var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
                settings = Core.RefreshToLatestVersion(settings);
                // Writing the upgraded model back keeps the file on disk in step with the version
                // the later steps use.
                ServiceApiBase.WriteToSettingsFileJson(settings);

                // Set before Core is built, so the connections it makes use the operating system's
                // default TLS protocols.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;

                AppContext.SetSwitch("Switch.System.IdentityModel.DisableMultipleDNSEntriesInSANCertificate", true);

                ServiceApi.UpdateServiceSettingsFromModel(ref _settings, settings);

                // The settings are passed by reference, so Core works with this host's settings
                // variable.
                _core = new Core(ref this._settings, true);
            }
            catch (ConfigurationErrorsException ex)
            {
                // Both handlers log their own message and rethrow, so a failed Init still fails
                // service start or the console run.
                LogError("Failed to start the service due to a configuration error", ex);
                throw ex;
            }
            catch (Exception ex)
            {
                LogError("Failed to start the service due to one or more errors", ex);
                throw ex;
            }
        }

        #region Service startup & stop members

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="args">The args.</param>
        protected override void OnStart(string[] args)
        {
            Init();
        }

        protected override void OnStop()
        {
            _core.Stop();
        }

        /// <summary>
        /// Reads the settings file, changes only Environment and writes it back; the console
        /// /setenvironment= switch uses this.
        /// </summary>
        public static void SetEnvironment(string environment)
        {
            var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
            settings.Environment = environment;
            ServiceApiBase.WriteToSettingsFileJson(settings);
        }
        #endregion

        #region Generated code from designer

        /// <summary> 
        ///Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceController1 = new System.ServiceProcess.ServiceController();
        }

        #endregion
    }
}
