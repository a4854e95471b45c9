/*
 * Rewrites the settings file in protected form whenever it is not already protected. A hosted loop
 * wakes every ten seconds and opens a fresh DI scope. It reads and deserializes the JSON file
 * under the content root, then asks the scoped ISaveProtectedSettingsService to serialize the same
 * nine sections. SaveAsync is called only when that output differs from a plain re-serialization
 * of the file. A failure in one pass is logged, and the loop tries again on the next tick.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.Common;

using Gallerel.Libraries.SecretManagement.BackgroundServices;

using SettingsJsonSerializerOptions = Gallerel.Libraries.SecretManagement.SettingsJsonSerializerOptions;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Agent.LogFileParser.Settings;

namespace Gallerel.Libraries.SettingsProtection;

public class ProtectSettingsBackgroundService : BackgroundService
{
    private readonly ILogger<ProtectSettingsBackgroundService> _logger;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// _host supplies ContentRootPath, the directory that the settings file name is resolved
    /// against.
    /// </summary>
    private readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment _host;
    public ProtectSettingsBackgroundService(ILogger<ProtectSettingsBackgroundService> logger, IServiceProvider serviceProvider, Microsoft.AspNetCore.Hosting.IWebHostEnvironment host)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _host = host;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The delay sits outside the try block, so cancellation during the wait throws out of
        // ExecuteAsync and ends the service instead of being logged as a failed pass.
        while (!stoppingToken.IsCancellationRequested)
        {
            // Check the settings file periodically
            await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken);

            // A new scope is created on each pass so scoped services are built fresh and disposed
            // at the end of the iteration, including when continue skips ahead.
            using var scope = _serviceProvider.CreateScope();
            try
            {
                var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

                var json = await System.IO.File.ReadAllTextAsync(Path.Combine(_host.ContentRootPath, SettingFileName.Value));

                var settings = System.Text.Json.JsonSerializer.Deserialize<SettingsRoot>(json, SettingsJsonSerializerOptions.JsonSerializerOptions);

                // This uses the same options as the protected output, so whitespace or formatting
                // in the file alone never counts as a difference. It runs before the null check,
                // so a JSON null document still serializes without throwing.
                var originalContent = JsonSerializer.Serialize(settings, SettingsJsonSerializerOptions.JsonSerializerOptions);

                if (settings is null)
                {
                    _logger.LogError("Settings not found, skipping protection.");
                    continue;
                }

                // These four sections are wrapped in their option model types so that all nine
                // sections reach Serialize and SaveAsync in the same order and shape.
                var envModel = new EnvironmentSettingsModel() { Environment = settings.Environment };
                var versionModel = new VersionSettingsModel() { Version = settings.Version };
                var connectionStringsModel = new ConnectionStringsSettingsModel() { ConnectionStrings = settings.ConnectionStrings };
                var allowedHostsModel = new AllowedHostsSettingsModel() { AllowedHosts = settings.AllowedHosts };

                var protectedContent = saveSettingsService.Serialize(
                    envModel,
                    versionModel,
                    settings.SecretManagement,
                    settings.AiDiagnostics,
                    settings.Serilog,
                    connectionStringsModel,
                    settings.Settings,
                    settings.Relay,
                    allowedHostsModel);


                // Unequal strings mean protecting would change the file, so it is written. Equal
                // strings leave the file untouched until the next tick.
                if (originalContent != protectedContent)
                {
                    _logger.LogDebug("Settings not protected, protecting now.");

                    await saveSettingsService.SaveAsync(
                        envModel,
                        versionModel,
                        settings.SecretManagement,
                        settings.AiDiagnostics,
                        settings.Serilog,
                        connectionStringsModel,
                        settings.Settings,
                        settings.Relay,
                        allowedHostsModel);
                }
                else
                {
                    _logger.LogDebug("Settings already protected, skipping protection.");
                    continue;
                }
            }
            catch (Exception ex)
            {
                // A missing file, invalid JSON or a failing save all end up here, and the loop
                // keeps running.
                _logger.LogError(ex, "Failed to protect settings.");
            }
        }
    }
}
