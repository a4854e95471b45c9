/*
 * Runs the pickup core as a Windows service. On start, Init creates the service settings, reads
 * the JSON settings file, upgrades it to the latest version, writes it back, copies it into the
 * service settings and then builds the Core from them. Stop hands off to that Core, so Init has to
 * have run first. The static helpers read the same settings file to count enabled configurations
 * per source type, or to overwrite its environment value.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceProcess;

using Gallerel.LogAgent.PickupService;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;

using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Service.Loggers;

namespace Gallerel.LogAgent.PickupServiceHost
{
    public partial class PickupServiceHost : SimpleServiceBase
    {
        private Core _core;

        private Gallerel.Libraries.Service.Contracts.IServiceSettings _settings;

        /// <summary>
        /// Captured once in the constructor, so Init passes on whatever interactivity was seen when
        /// the host was created.
        /// </summary>
        private readonly bool _isUserInteractive;

        public PickupServiceHost() : base("PickupService")
        {
            _isUserInteractive = Environment.UserInteractive;
            InitializeComponent();
        }

        /// <summary>
        /// Control service - start
        /// </summary>
        protected override void OnStart(string[] args)
        {
            this.Init();
        }

        /// <summary>
        /// Control service - stop
        /// </summary>
        protected override void OnStop()
        {
            // Relies on the Core that Init assigned when the service started.
            _core.Stop();
        }

        /// <summary>
        /// Initialize service
        /// </summary>
        public override void Init()
        {
            try
            {
                // Created before anything touches the settings file, so both catch blocks can give
                // the logger a settings object that carries the service name even when reading or
                // upgrading the file fails.
                _settings = new ExtendedServiceSettings { ServiceName = this.ServiceName, IsUserInteractive = _isUserInteractive };

                // Read settings from file
                var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

                // Update to latest version
                settings = Gallerel.LogAgent.PickupService.Core.RefreshToLatestVersion(settings);

                // Save settings to file, so we always are using latest version
                ServiceApiBase.WriteToSettingsFileJson<SettingsModel>(settings);

                // Update service settings from model
                ServiceApi.UpdateServiceSettingsFromModel(ref _settings, settings);

                // Built last and given the settings by reference, after they have been filled from
                // the upgraded model.
                _core = new Core(ref _settings);
            }
            catch (ConfigurationErrorsException ex)
            {
                new Log4NetLogger(ref _settings, null).LogError($"Failed to start the service due to a configuration error", ex);
                // Rethrowing after logging keeps the original stack trace and makes the service
                // start fail instead of running without a Core.
                throw;
            }
            catch (Exception ex)
            {
                new Log4NetLogger(ref _settings, null).LogError($"Failed to start the service due to one or more errors", ex);
                throw;
            }
        }

        /// <summary>
        /// Each count is null when that list is missing from the file, and otherwise the number of
        /// entries with Enabled set; for example, three folders with two enabled give FoldersCount
        /// 2.
        /// </summary>
        internal static SettingsCount SettingsCount()
        {
            // Read settings from file
            var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();

            // Calculate the number of settings for each configuration and return the result
            return new SettingsCount
            {
                ActiveMQCount = EnabledCount(settings.ActiveMQs?.Cast<IBaseConfiguration>().ToList()),
                AnypointMQCount = EnabledCount(settings.AnypointMQs?.Cast<IBaseConfiguration>().ToList()),
                AMQPsCount = EnabledCount(settings.AMQPs?.Cast<IBaseConfiguration>().ToList()),
                EventHubCount = EnabledCount(settings.EventHubs?.Cast<IBaseConfiguration>().ToList()),
                FoldersCount = EnabledCount(settings.Folders?.Cast<IBaseConfiguration>().ToList()),
                MSMQCount = EnabledCount(settings.MSMQs?.Cast<IBaseConfiguration>().ToList()),
                PostgreSQLCount = EnabledCount(settings.PostgreSQLs?.Cast<IBaseConfiguration>().ToList()),
                ServiceBusQueueCount = EnabledCount(settings.ServiceBusQueues?.Cast<IBaseConfiguration>().ToList()),
                SQLServerCount = EnabledCount(settings.SQLServers?.Cast<IBaseConfiguration>().ToList()),
                BlobContainersCount = EnabledCount(settings.BlobContainers?.Cast<IBaseConfiguration>().ToList())
            };
        }

        private static int? EnabledCount(List<IBaseConfiguration> config)
        {
            // The null-conditional keeps a missing section (null) apart from a section with
            // nothing enabled (0).
            return config?.Where(c => c.Enabled).Count();
        }

        public static void SetEnvironment(string environment)
        {
            // Update the environment in the settings file
            var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
            // Only Environment changes; every other value is written back as read, without the
            // version refresh that Init applies.
            settings.Environment = environment;
            ServiceApiBase.WriteToSettingsFileJson<SettingsModel>(settings);
        }

        protected override void Dispose(bool disposing)
        {
            // Frees the designer container only on an explicit dispose, not from a finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
