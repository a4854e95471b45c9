/*
 * Registers three scoped syncers, created anew in each scope, and one shared state object.
 */
using Gallerel.Service.MonitoringServiceCore.Syncers;

namespace Gallerel.Service.MonitoringServiceCore.DependencyInjection
{
    /// <summary>
    /// Provides extension methods for the register syncers.
    /// </summary>
    /// <remarks>
    /// This static class contains extension methods that are added to the register syncers class.
    /// These methods are used throughout the application to modify the application's workings.
    /// </remarks>
    public static class RegisterSyncersExtensions
    {
        /// <summary>
        /// Registers syncers.
        /// </summary>n
        /// <param name="services">The services.</param>
        public static IServiceCollection RegisterSyncers(this IServiceCollection services)
        {
            // NotificationSyncerGlobalState is the only singleton, so one instance is shared by
            // every scope, and whatever it holds outlives each scoped NotificationSyncer.
            services
                .AddScoped<RecurrenceSyncer>()
                .AddScoped<NotificationSyncer>()
                .AddScoped<AlarmPluginSyncer>()
                .AddSingleton<NotificationSyncerGlobalState>()
                ;

            return services;
        }
    }
}
