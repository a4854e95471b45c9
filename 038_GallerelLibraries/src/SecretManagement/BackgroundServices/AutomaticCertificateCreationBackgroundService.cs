using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.SecretManagement.Services;

namespace Gallerel.Libraries.SecretManagement.BackgroundServices;

/// <summary>
/// Represents a background service that creates the encryption certificate when it is missing or near expiration.
/// </summary>
public class AutomaticCertificateCreationBackgroundService : BackgroundService
{
    private readonly ILogger<AutomaticCertificateCreationBackgroundService> _logger;
    private readonly IServiceScopeFactory _serviceScopeFactory;

    public AutomaticCertificateCreationBackgroundService(ILogger<AutomaticCertificateCreationBackgroundService> logger, IServiceScopeFactory serviceScopeFactory)
    {
        _logger = logger;
        _serviceScopeFactory = serviceScopeFactory;
    }

    /// <inheritdoc/>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // A new scope each cycle, since the creation service reads scoped option snapshots.
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                try
                {
                    await scope.ServiceProvider.GetRequiredService<AutomaticCertificateCreationService>().CreateCertificateIfNeededAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "An error occurred while creating the encryption certificate.");
                }
            }

            await Task.Delay(TimeSpan.FromHours(1), stoppingToken).ConfigureAwait(false);
        }
    }
}
