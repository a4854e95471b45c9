/*
 * Registers the alarm plugins as singletons under IAlarmPluginBase, so an
 * IEnumerable<IAlarmPluginBase> receives all of them in registration order.
 */
using Gallerel.Libraries.Plugins.Core.Alarms.Interfaces;
using Gallerel.Plugin.Alarm.Email;
using Gallerel.Plugin.Alarm.EmailOptions;
using Gallerel.Plugin.Alarm.EventLog;
using Gallerel.Plugin.Alarm.Webhook;

namespace Gallerel.Service.MonitoringServiceCore.DependencyInjection
{
    /// <summary>
    /// Provides extension methods for the register plugins.
    /// </summary>
    /// <remarks>
    /// This static class contains extension methods that are added to the register plugins class.
    /// These methods are used throughout the application to modify the application's workings.
    /// </remarks>
    public static class RegisterPluginsExtensions
    {
        /// <summary>
        /// Registers plugins.
        /// </summary>n
        /// <param name="services">The services.</param>
        public static IServiceCollection RegisterPlugins(this IServiceCollection services)
        {
            // Two different classes are named EmailAlarm, so both are written with their full
            // namespaces.
            services.AddSingleton<IAlarmPluginBase, Gallerel.Plugin.Alarm.Email.EmailAlarm>();
            services.AddSingleton<IAlarmPluginBase, Gallerel.Plugin.Alarm.EmailOptions.EmailAlarm>();
            services.AddSingleton<IAlarmPluginBase, HttpAlarm>();

            // The event log plugin is registered only on Windows; on any other platform a test for
            // its GUID finds no plugin, and TestAlarmPluginHelper throws.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                services
                    .AddSingleton<IAlarmPluginBase, EventLogAlarm>();
            }

            return services;
        }
    }
}
