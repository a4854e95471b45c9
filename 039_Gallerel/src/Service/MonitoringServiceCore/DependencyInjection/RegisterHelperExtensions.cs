/*
 * Registers helper classes and the source syncer with the container, each with its own lifetime.
 */
using Gallerel.Service.MonitoringServiceCore.Helpers;
using Gallerel.Service.MonitoringServiceCore.Syncers;

namespace Gallerel.Service.MonitoringServiceCore.DependencyInjection
{
    /// <summary>
    /// Provides extension methods for the register helpers.
    /// </summary>
    /// <remarks>
    /// This static class contains extension methods that are added to the register helpers class.
    /// These methods are used throughout the application to modify the application's workings.
    /// </remarks>
    public static class RegisterHelperExtensions
    {
        /// <summary>
        /// Registers helpers.
        /// </summary>n
        /// <param name="services">The services.</param>
        public static IServiceCollection RegisterHelpers(this IServiceCollection services)
        {
            // Singletons live for the whole process, so they must not take scoped services such as
            // those registered below, or they would keep one scope's instance forever.
            services
                .AddSingleton<SourceETagHelper>()
                .AddSingleton<SourceSyncer>();

            // TestAlarmPluginHelper and the DistributeAlarmHelper it needs are both scoped, so
            // they come from the same scope; SourceHelper is transient and is built anew on every
            // resolution.
            services
                .AddTransient<SourceHelper>()
                
                .AddScoped<AutoHealingsHelper>()

                .AddScoped<TestAlarmPluginHelper>()

                .AddScoped<DistributeAlarmHelper>()
                ;

            return services;
        }
    }
}
