/*
 * Every hour, opens a new DI scope, resolves all registered IDataRotationService instances, asks
 * each whether rotation is needed and rotates it if so. A scope per pass lets scoped services be
 * used from this hosted service and disposes them after each pass. An exception in one service is
 * logged and does not stop the others or the loop.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.SecretManagement.Abstractions;

namespace Gallerel.Libraries.SecretManagement.BackgroundServices;

/// <summary>
/// Represents a background service that automatically rotates data based on the configured schedule.
/// </summary>
/// <see href="https://learn.microsoft.com/en-us/dotnet/core/extensions/create-background-service-with-hosted-service?pivots=dotnet-9-0"/>
public class AutomaticDataRotationBackgroundService : BackgroundService
{
    private readonly ILogger<AutomaticDataRotationBackgroundService> _logger;
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomaticDataRotationBackgroundService"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="serviceScopeFactory">The service scope factory.</param>
    public AutomaticDataRotationBackgroundService(ILogger<AutomaticDataRotationBackgroundService> logger, IServiceScopeFactory serviceScopeFactory)
    {
        _logger = logger;
        _serviceScopeFactory = serviceScopeFactory;
    }

    /// <inheritdoc/>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                // Resolving IEnumerable yields an empty sequence when nothing is registered, so
                // such a pass does nothing.
                var dataRotationServices = scope.ServiceProvider.GetRequiredService<IEnumerable<IDataRotationService>>();
                foreach (var dataRotationService in dataRotationServices)
                {
                    try
                    {
                        if (await dataRotationService.IsDataRotationNeededAsync(stoppingToken).ConfigureAwait(false))
                        {
                            await dataRotationService.RotateDataAsync(stoppingToken).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // This also catches cancellation raised inside a service, so the remaining
                        // services are still visited before the delay observes the token.
                        _logger.LogError(ex, "An error occurred while rotating data.");
                    }
                }
            }

            // The first pass runs at startup. Later passes start one hour after the previous one
            // finished, so the interval grows with pass duration; cancellation here throws and
            // ends ExecuteAsync.
            await Task.Delay(TimeSpan.FromHours(1), stoppingToken).ConfigureAwait(false);
        }
    }
}
