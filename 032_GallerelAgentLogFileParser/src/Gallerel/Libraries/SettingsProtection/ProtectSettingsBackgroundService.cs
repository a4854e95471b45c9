/*
 * Runs a loop for the file-based deployments that, every ten seconds, reads appsettings.json from
 * the content root, deserializes it into SettingsRoot and asks the scoped
 * ISaveProtectedSettingsService for its serialized form of the same values. When that text differs
 * from the file's re-serialized text, the service saves the settings; otherwise nothing is
 * written. Each pass uses its own DI scope and logs its failures rather than rethrowing them, so
 * one bad read does not stop the loop.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.LogFileParser.Settings;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Background service responsible for ensuring the application's configuration settings
/// are protected within a file. Settings are encrypted and saved to the application's appsettings.json
/// file only if their protected form differs from the content of the file.
/// </summary>
public class ProtectSettingsBackgroundService : BackgroundService
{
    private readonly ILogger<ProtectSettingsBackgroundService> _logger;
    /// <summary>
    /// Root provider; scoped services are resolved only through a scope created for each pass.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly IWebHostEnvironment _host;

    /// <summary>
    /// Represents a background service that periodically protects application settings by encrypting them
    /// before writing to files.
    /// </summary>
    public ProtectSettingsBackgroundService(ILogger<ProtectSettingsBackgroundService> logger, IServiceProvider serviceProvider, IWebHostEnvironment host)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _host = host;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (stoppingToken.IsCancellationRequested == false)
        {
            // Sits outside the try block, so when the host stops, the delay's cancellation
            // exception ends ExecuteAsync instead of being logged as a failure; the first pass
            // also waits ten seconds.
            await Task.Delay(10 * 1000, stoppingToken);

            // Disposed at the end of every iteration, including the continue below, which releases
            // the scoped save service.
            using var scope = _serviceProvider.CreateScope();

            try
            {
                var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

                // A missing file or a read error lands in the catch below, and the read is tried
                // again on the next pass.
                var existingSettingsSerialized = await File.ReadAllTextAsync(Path.Combine(_host.ContentRootPath, SettingFileName.Value), default);

                var existingSettingsDeserialized = JsonSerializer.Deserialize<SettingsRoot>(existingSettingsSerialized, SettingsJsonSerializerOptions.JsonSerializerOptions);
                // Re-serializing with the same options normalizes the file's layout, so the
                // comparison below reflects content rather than the file's own whitespace or
                // property order.
                var existingSettingsReSerialized = JsonSerializer.Serialize(existingSettingsDeserialized, SettingsJsonSerializerOptions.JsonSerializerOptions);

                // Deserialize returns null for a file containing the JSON literal null.
                if (existingSettingsDeserialized == null)
                {
                    _logger.LogError("Settings not found, skipping protection.");
                    continue;
                }

                // Scalar values are wrapped back into their option models because the save service
                // takes the same models the scoped SettingsRoot factory uses.
                var environmentSettingsModel = new EnvironmentSettingsModel() { Environment = existingSettingsDeserialized.Environment };
                var versionSettingsModel = new VersionSettingsModel() { Version = existingSettingsDeserialized.Version };
                var connectionStringsSettingsModel = new ConnectionStringsSettingsModel() { ConnectionStrings = existingSettingsDeserialized.ConnectionStrings };
                var allowedHostsSettingsModel = new AllowedHostsSettingsModel() { AllowedHosts = existingSettingsDeserialized.AllowedHosts };

                var serializedData = saveSettingsService.Serialize(
                    environmentSettingsModel,
                    versionSettingsModel,
                    existingSettingsDeserialized.SecretManagement,
                    existingSettingsDeserialized.AiDiagnostics,
                    existingSettingsDeserialized.Serilog,
                    connectionStringsSettingsModel,
                    existingSettingsDeserialized.Settings,
                    existingSettingsDeserialized.Relay,
                    allowedHostsSettingsModel);

                // Ordinal string comparison; any difference, for example a value the service
                // writes in a different form, triggers a save with exactly the values just
                // compared.
                if (existingSettingsReSerialized != serializedData)
                {
                    _logger.LogDebug("Settings not protected, protecting now.");
                    await saveSettingsService.SaveAsync(
                        environmentSettingsModel,
                        versionSettingsModel,
                        existingSettingsDeserialized.SecretManagement,
                        existingSettingsDeserialized.AiDiagnostics,
                        existingSettingsDeserialized.Serilog,
                        connectionStringsSettingsModel,
                        existingSettingsDeserialized.Settings,
                        existingSettingsDeserialized.Relay,
                        allowedHostsSettingsModel);
                }
                else
                {
                    _logger.LogDebug("Settings already protected, skipping protection.");
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to protect settings.");
            }
        }
    }
}
