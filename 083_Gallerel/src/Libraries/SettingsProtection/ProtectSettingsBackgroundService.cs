/*
 * Every ten seconds, in a fresh DI scope, the loop reads the settings file under the content root
 * and round-trips it through SettingsRoot with the shared serializer options. It then asks
 * ISaveProtectedSettingsService to serialize the same nine sections. SaveAsync runs only when that
 * output differs from the round-trip text. The first check happens ten seconds after start,
 * because the delay comes before any work. Errors in one pass are logged and do not stop later
 * passes.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Libraries.SettingsProtection
{
    /// <summary>
    /// Every ten seconds, reads the settings file and writes it back through
    /// ISaveProtectedSettingsService when re-serializing it changes the text.
    /// </summary>
    public class ProtectSettingsBackgroundService : BackgroundService
    {
        private readonly ILogger<ProtectSettingsBackgroundService> _logger;
        private readonly IServiceProvider _serviceProvider;
        private readonly IWebHostEnvironment _host;

        public ProtectSettingsBackgroundService(ILogger<ProtectSettingsBackgroundService> logger, IServiceProvider serviceProvider, IWebHostEnvironment host)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
            _host = host;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // The delay is outside the try block, so cancellation at shutdown throws out of
                // ExecuteAsync and ends the loop instead of being logged as a failure.
                await Task.Delay(10000, stoppingToken);

                // A scope is created per pass because ISaveProtectedSettingsService is registered
                // as scoped, while a hosted service lives for the whole application.
                using (var scope = _serviceProvider.CreateScope())
                {
                    try
                    {
                        var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

                        // The path is the content root joined with SettingFileName.Value.
                        var appSettingsContent = await File.ReadAllTextAsync(Path.Combine(_host.ContentRootPath, SettingFileName.Value));

                        var jsonSource = appSettingsContent;
                        var settings = JsonSerializer.Deserialize<SettingsRoot>(jsonSource, SettingsJsonSerializerOptions.JsonSerializerOptions);
                        // The comparison below uses this re-serialized text rather than the raw
                        // file. Whitespace, formatting or other differences that vanish in a
                        // round-trip therefore never trigger a save.
                        var inputJsonString = JsonSerializer.Serialize(settings, SettingsJsonSerializerOptions.JsonSerializerOptions);

                        // Deserialize returns null when the file holds the JSON literal null. In
                        // that case continue disposes the scope and waits for the next pass.
                        if (settings == null)
                        {
                            _logger.LogError("Settings not found, skipping protection.");
                            continue;
                        }

                        // The scalar and dictionary top-level values are wrapped in the same model
                        // types that SettingsProtectionExtensions registers as options. This lets
                        // them go to Serialize and SaveAsync alongside the object sections.
                        var environmentSettingsModel = new EnvironmentSettingsModel { Environment = settings.Environment };
                        var versionSettingsModel = new VersionSettingsModel { Version = settings.Version };
                        var connectionStringsSettingsModel = new ConnectionStringsSettingsModel { ConnectionStrings = settings.ConnectionStrings };
                        var allowedHostsSettingsModel = new AllowedHostsSettingsModel { AllowedHosts = settings.AllowedHosts };

                        // Serialize all settings
                        var outputJsonString = saveSettingsService.Serialize(
                            environmentSettingsModel,
                            versionSettingsModel,
                            settings.SecretManagement,
                            settings.AiDiagnostics,
                            settings.Serilog,
                            connectionStringsSettingsModel,
                            settings.Settings,
                            settings.Relay,
                            allowedHostsSettingsModel
                        );

                        // SaveAsync receives exactly the same nine arguments, in the same order,
                        // as Serialize, so what gets saved matches what was compared.
                        if (inputJsonString != outputJsonString)
                        {
                            _logger.LogDebug("Settings not protected, protecting now.");

                            await saveSettingsService.SaveAsync(
                                environmentSettingsModel,
                                versionSettingsModel,
                                settings.SecretManagement,
                                settings.AiDiagnostics,
                                settings.Serilog,
                                connectionStringsSettingsModel,
                                settings.Settings,
                                settings.Relay,
                                allowedHostsSettingsModel
                            );
                        }
                        else
                        {
                            _logger.LogDebug("Settings already protected, skipping protection.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged and the loop goes on to the next pass. This
                        // includes a missing or unreadable file, invalid JSON, or a failing save.
                        _logger.LogError(ex, "Failed to protect settings.");
                    }
                }
            }
        }
    }
}
