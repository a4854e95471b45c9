using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Libraries.Agent.Settings;
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Background service responsible for protecting user secrets in the application settings.
/// </summary>
public class ProtectSettingsBackgroundService : BackgroundService
{
    private readonly ILogger<ProtectSettingsBackgroundService> _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IWebHostEnvironment _host;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProtectSettingsBackgroundService"/> class.
    /// </summary>
    /// <param name="logger">The logger for capturing and logging information and errors.</param>
    /// <param name="serviceProvider">The service provider for accessing required services.</param>
    /// <param name="host">The host environment for the application.</param>
    public ProtectSettingsBackgroundService(
        ILogger<ProtectSettingsBackgroundService> logger,
        IServiceProvider serviceProvider
        ,IWebHostEnvironment host
        )
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _host = host;
    }

    /// <summary>
    /// Executes the background service and initiates the protection of user secrets after a delay.
    /// </summary>
    /// <param name="stoppingToken">The token to signal cancellation of the service.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Checks the file every ten seconds until shutdown; a cancelled delay throws and ends the
        // loop rather than being caught below.
        while (!stoppingToken.IsCancellationRequested)
        {
            // The wait comes first, so the file is not touched until ten seconds after start.
            await Task.Delay(10_000, stoppingToken);

            // Disposed at the end of each pass, so scoped services never outlive one check.
            using var scope = _serviceProvider.CreateScope();

            try
            {
                var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

                // Always reads appsettings.json under the content root, whatever configuration
                // sources the host uses.
                var content = await File.ReadAllTextAsync(Path.Combine(_host.ContentRootPath, SettingFileName.Value));

                var json = content;

                var model = JsonSerializer.Deserialize<SettingsRoot>(json, SettingsJsonSerializerOptions.JsonSerializerOptions);

                // Re-serializing with the same options as the save service gives a normalized
                // form, so the comparison below sees only real content differences, not
                // formatting.
                var payload = JsonSerializer.Serialize(model, SettingsJsonSerializerOptions.JsonSerializerOptions);

                // An empty file or a literal null deserializes to null; the pass is skipped and
                // retried next cycle.
                if (model is null)
                {
                    _logger.LogError("Settings not found, skipping protection.");
                    continue;
                }

                var environment = new Libraries.Agent.Settings.EnvironmentSettingsModel
                {
                    Environment = model.Environment
                };


                var version = new Libraries.Agent.Settings.VersionSettingsModel
                {
                    Version = model.Version
                };

               
                var connectionStringsSettings = new ConnectionStringsSettingsModel
                {
                    ConnectionStrings = model.ConnectionStrings
                };

                var allowedHostsSettings = new AllowedHostsSettingsModel
                {
                    AllowedHosts = model.AllowedHosts
                };

                // Produces the text the save service would write; if it equals the current
                // normalized text, every sensitive value is already stored in protected form.
                var protectedSettings = saveSettingsService.Serialize(environment, version, model.SecretManagement, model.AiDiagnostics, model.Serilog, connectionStringsSettings, model.Settings, model.Relay, allowedHostsSettings);

                // Writing only on a difference avoids rewriting the file every cycle, which would
                // fire reload tokens and rebind options each time.
                if (payload != protectedSettings)
                {
                    _logger.LogDebug("Settings not protected, protecting now.");

                    await saveSettingsService.SaveAsync(environment, version, model.SecretManagement, model.AiDiagnostics, model.Serilog, connectionStringsSettings, model.Settings, model.Relay, allowedHostsSettings);

                    continue;
                }

                _logger.LogDebug("Settings already protected, skipping protection.");

                continue;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to protect settings.");

                continue;
            }
        }
    }
}
