/*
 * Blocks until the SQL database answers, then starts the web host and blocks for its lifetime.
 */
using Gallerel.Service.MonitoringServiceCore.Services;

namespace Gallerel.Service.MonitoringServiceCore.Extensions
{
    /// <summary>
    /// Provides extension methods for the run application.
    /// </summary>
    /// <remarks>
    /// This static class contains extension methods that are added to the run application class.
    /// These methods are used throughout the application to modify the application's workings.
    /// </remarks>
    public static class RunApplicationExtensions
    {
        /// <summary>
        /// Initializes and starts the host for the monitor service.
        /// </summary>
        /// <param name="host">The host instance to initialize and start.</param>
        public static void RunApplication(this IHost host)
        {
            var scopeFactory = host.Services.GetRequiredService<IServiceScopeFactory>();

            // The scope, and the health service resolved from it, is disposed before the host
            // runs, so nothing from the wait loop outlives startup.
            using (var scope = scopeFactory.CreateScope())
            {
                // When using the Kestrel MonitorService as a windows-service, we need to wait for the SQLServer to be ready.
                // This is a workaround to ensure that the service does not start before the SQLServer is available.
                var healthService = scope.ServiceProvider.GetRequiredService<IsSqlServeraAliveService>();

                // Polls once a second with no limit; if the database never becomes reachable, the
                // host never starts and this call never returns.
                while (!healthService.IsSqlServerAlive())
                {
                    Thread.Sleep(1000);
                }
            }

            // Run blocks the calling thread until the host shuts down.
            host.Run();
        }
    }
}
