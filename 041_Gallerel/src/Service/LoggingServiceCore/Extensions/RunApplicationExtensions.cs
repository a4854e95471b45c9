/*
 * Starts the host only after SQL Server answers and the logging service's API key is loaded into
 * shared state. A scope resolves the liveness check, the system parameter manager and
 * LoggingServiceGlobalState. The key is read from a JSON artifact stored as a system parameter and
 * written to that state, which the x-api-key authentication setup reads.
 */
using LazyCache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Service.LoggingServiceCore.BackgroundServices;
using Gallerel.Service.LoggingServiceCore.Services;

namespace Gallerel.Service.LoggingServiceCore.Extensions;

/// <summary>
/// Run Application Extensions
/// </summary>
public static class RunApplicationExtensions {
    public static void RunApplication(this IHost host) {
        Guid transactionId = SequentialGuid.NewSequentialGuid();

        // Check if Sql-server is alive before we can use it..
        var serviceScopeFactory = host.Services.GetRequiredService<IServiceScopeFactory>();
        using (var scope = serviceScopeFactory.CreateScope()) {
            var isSqlServeraAliveService = scope.ServiceProvider.GetRequiredService<IsSqlServeraAliveService>();

            // Polls once per second, blocking the calling thread until the check succeeds, with no
            // attempt limit.
            while (!isSqlServeraAliveService.IsSqlServerAlive()) {
                System.Threading.Thread.Sleep(1000); // wait 1 second before checking again
            }

            var systemParameterManager = scope.ServiceProvider.GetRequiredService<SystemParameterManager>();

            var loggingServicePluginState = scope.ServiceProvider.GetRequiredService<LoggingServiceGlobalState>();

            // Despite the variable name, this fetches the ProductArtifactsPath parameter, whose
            // value is parsed as JSON to find the LoggingService artifact.
            var systemParameterXapikey = systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath);
            var artifact = systemParameterXapikey.Value.GetArtifactFromJsonString(ArtifactTypes.LoggingService);

            loggingServicePluginState.XApiKey = artifact.XApiKey;
        }

        // This runs only after the key is set, so authentication never sees it unset; Run blocks
        // until shutdown.
        host.Run();
    }
}
