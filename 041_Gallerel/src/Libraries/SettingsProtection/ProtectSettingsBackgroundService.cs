using Gallerel.Libraries.AspNetCore.SettingModels;

using SettingsModels = Gallerel.Libraries.AspNetCore.SettingsModels;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Background service that periodically checks if settings need protection (encryption) and ensures they are properly protected.
/// Runs every 10 seconds to verify protection status.
/// </summary>
public class ProtectSettingsBackgroundService : BackgroundService
{
    private readonly ILogger<ProtectSettingsBackgroundService> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IWebHostEnvironment _host;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProtectSettingsBackgroundService"/> class.
    /// </summary>
    /// <param name="logger">Logger for recording service operations and errors.</param>
    /// <param name="serviceProvider">Service provider for creating service scopes.</param>
    /// <param name="host">Web host environment for accessing content root path.</param>
    public ProtectSettingsBackgroundService(ILogger<ProtectSettingsBackgroundService> logger, IServiceProvider serviceProvider, IWebHostEnvironment host)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _host = host;
    }

    /// <summary>
    /// Executes the background service logic to continuously monitor and protect settings.
    /// Runs in a loop, checking if settings need protection (encryption) every 10 seconds.
    /// Compares current appsettings.json with expected protected format and re-saves if needed.
    /// Continues running until the stopping token is triggered.
    /// </summary>
    /// <param name="stoppingToken">Cancellation token that signals when the service should stop execution.</param>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The delay comes before the first check, so nothing is protected during the first ten
            // seconds; cancellation during the delay throws and ends the loop.
            await Task.Delay(10000, stoppingToken); // Check every 10 seconds

            using IServiceScope scope = _serviceProvider.CreateScope();
            {
                try
                {
                    ISaveProtectedSettingsService saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

                    // Re-read from disk every cycle so edits made to the file while running are
                    // picked up and protected.
                    string appSettingsJsonContent = await File.ReadAllTextAsync(Path.Combine(_host.ContentRootPath, SettingFileName.Value));

                    SettingsRoot? settingsRoot = System.Text.Json.JsonSerializer.Deserialize<SettingsRoot>(appSettingsJsonContent, SettingsJsonSerializerOptions.JsonSerializerOptions);

                    // The file is round-tripped through the same options as the protected output,
                    // so formatting differences alone do not count as a mismatch.
                    string savedJson = System.Text.Json.JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);

                    // A literal JSON null deserializes to null; the cycle is skipped and retried
                    // on the next tick.
                    if (settingsRoot == null)
                    {
                        _logger.LogError("Settings not found, skipping protection.");
                        continue;
                    }

                    // These sections are wrapped in their own models because Serialize and
                    // SaveAsync take one model per section.
                    ConnectionStringsSettingsModel connectionStringsSettingsModel = new()
                    {
                        ConnectionStrings = settingsRoot.ConnectionStrings
                    };
                    SettingsModels.ServicesSettingsModel servicesSettingsModel = new()
                    {
                        Services = settingsRoot.Services
                    };

                    AllowedHostsSettingsModel allowedHostsSettingsModel = new()
                    {
                        AllowedHosts = settingsRoot.AllowedHosts
                    };

                    // Protect the settings
                    string protectedSettingsJson = saveSettingsService.Serialize(
                        settingsRoot.LoggingServiceSettings,
                        settingsRoot.SecretManagement,
                        settingsRoot.Authentication,
                        connectionStringsSettingsModel,
                        servicesSettingsModel,
                        settingsRoot.Logging,
                        allowedHostsSettingsModel);

                    // Any difference between the normalized file and its protected serialization,
                    // such as a plain-text secret, leads to a re-save; identical output means
                    // nothing is written.
                    if (savedJson != protectedSettingsJson)
                    {
                        _logger.LogDebug("Settings not protected, protecting now.");

                        // Re-save to ensure protection
                        await saveSettingsService.SaveAsync(
                            settingsRoot.LoggingServiceSettings,
                            settingsRoot.SecretManagement,
                            settingsRoot.Authentication,
                            connectionStringsSettingsModel,
                            servicesSettingsModel,
                            settingsRoot.Logging,
                            allowedHostsSettingsModel);

                        continue;
                    }

                    _logger.LogDebug("Settings already protected, skipping protection.");
                    continue;
                }
                catch (Exception ex)
                {
                    // Errors such as a missing file or invalid JSON are logged and swallowed so
                    // the loop keeps running and retries in ten seconds.
                    _logger.LogError(ex, "Failed to protect settings.");
                    continue;
                }
            }
        }
    }
}
