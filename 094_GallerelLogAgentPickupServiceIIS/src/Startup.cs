/*
 * Starts the pickup service when the IIS application starts. The settings JSON is loaded, brought
 * to the latest version, written back, copied into the service settings, and only then used to
 * build Core. Because of this order, the file on disk and the settings given to Core match the
 * upgraded model.
 */
using System;
using System.Linq;
using log4net;
using Gallerel.LogAgent.PickupService.Models;
using Gallerel.LogAgent.PickupService.Models.Settings;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.LogAgent.PickupService.IISHost
{
    public class Startup
    {
        static readonly ILog _log = LogManager.GetLogger("Startup");
        /// <summary>
        /// The static field holds the single Core instance created at startup for as long as the
        /// application domain lives.
        /// </summary>
        private static Core _core;

        public static void ApplicationStart()
        {
            _log.Info("Application started...");

            var serviceSettings = new ExtendedServiceSettings
            {
                ServiceName = "PickupService",
                IsUserInteractive = Environment.UserInteractive
            } as IServiceSettings;

            // Load and update settings (if needed).
            var settings = ServiceApiBase.ReadFromSettingsFileJson<SettingsModel>();
            // The result is written back unconditionally, so later reads of the file, such as the
            // page's SettingsCount, see the refreshed format.
            settings = Core.RefreshToLatestVersion(settings);

            // Write updated settings to disk
            ServiceApiBase.WriteToSettingsFileJson(settings);

            // Copy settings from the model to the Service Settings object
            ServiceApi.UpdateServiceSettingsFromModel(ref serviceSettings, settings);

            // The settings are passed by ref, so the Core constructor may replace the object that
            // serviceSettings refers to.
            _core = new Core(ref serviceSettings);
        }

    }
}
