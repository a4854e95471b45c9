/*
 * Every ten seconds until stopped, reads appsettings.json from the content root and deserializes
 * it into SettingsRoot. It then has ISaveProtectedSettingsService serialize the sections, and
 * compares that text with a plain re-serialization of the same settings. If the two differ, the
 * sections are saved through the service. Each pass runs in its own DI scope, and a failure is
 * logged without stopping the loop.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Libraries.SettingsProtection
{
    /// <inheritdoc />
    public class ProtectSettingsBackgroundService : Microsoft.Extensions.Hosting.BackgroundService
    {
        private readonly Microsoft.Extensions.Logging.ILogger<ProtectSettingsBackgroundService> _logger;
        /// <summary>
        /// The root provider, used only to create one scope per pass.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Only ContentRootPath is read from this, to locate appsettings.json.
        /// </summary>
        private readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment _host;

        /// <inheritdoc />
        public ProtectSettingsBackgroundService(
            Microsoft.Extensions.Logging.ILogger<ProtectSettingsBackgroundService> logger,
            IServiceProvider serviceProvider,            
            Microsoft.AspNetCore.Hosting.IWebHostEnvironment host)
        {
            this._logger = logger;
            this._serviceProvider = serviceProvider;
            this._host = host;
        }

        /// <inheritdoc />
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The delay comes first, so the first check runs ten seconds after start. Cancelling
            // during the delay ends the method with an OperationCanceledException, because the
            // delay sits outside the try.
            while (!stoppingToken.IsCancellationRequested)
            {
                // Wait for the primary application to finish initializing configure encryption
                await Task.Delay(10_000, stoppingToken);

                // A new scope on each pass means scoped services such as the save service are
                // created fresh and disposed at the end of that pass.
                using (var scope = _serviceProvider.CreateScope())
                {
                    try
                    {
                        var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

                        // Read the current settings appsettings.json file from file into C# class Settings.

                        string appSettingsJson = await System.IO.File.ReadAllTextAsync(System.IO.Path.Combine(this._host.ContentRootPath, "appsettings.json"));

                        // Deserialize the JSON string to an object
                        var settings = System.Text.Json.JsonSerializer.Deserialize<SettingsRoot>(appSettingsJson, SettingsJsonSerializerOptions.JsonSerializerOptions);

                        // The baseline is built from the deserialized object with the same
                        // options, not from the raw file text, so the file's whitespace and layout
                        // alone never count as a difference.
                        var origSerializedSettings = System.Text.Json.JsonSerializer.Serialize(settings, SettingsJsonSerializerOptions.JsonSerializerOptions);

                        // The continue still disposes the scope and goes back to the delay, so a
                        // file whose JSON is null is tried again on the next pass.
                        if (settings == null)
                        {
                            this._logger.LogError("Settings not found, skipping protection.");
                            continue;
                        }

                        // These three sections reach the service wrapped in their models, while
                        // the other sections are passed straight from the root.
                        ConnectionStringsSettingsModel connectionStringsSettings = new ConnectionStringsSettingsModel { ConnectionStrings = settings.ConnectionStrings };
                        ServicesSettingsModel servicesSettings = new ServicesSettingsModel { Services = settings.Services };
                        AllowedHostsSettingsModel allowedHostsSettings = new AllowedHostsSettingsModel { AllowedHosts = settings.AllowedHosts };

                        // Any difference between this text and the baseline leads to a save,
                        // whatever caused it.
                        var serializedSettings = saveSettingsService.Serialize(settings.SecretManagement, settings.Authentication, connectionStringsSettings, servicesSettings, settings.Logging, allowedHostsSettings);

                        // Check if the settings are already protected
                        if (origSerializedSettings != serializedSettings)
                        {
                            // Protect the settings
                            this._logger.LogDebug("Settings not protected, protecting now.");
                            // SaveAsync receives the same six arguments as Serialize, not the
                            // string compared above.
                            await saveSettingsService.SaveAsync(settings.SecretManagement, settings.Authentication, connectionStringsSettings, servicesSettings, settings.Logging, allowedHostsSettings);
                        }
                        else
                        {
                            // Settings are already protected
                            this._logger.LogDebug("Settings already protected, skipping protection.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures from reading, parsing or saving all end up here and are logged,
                        // and the loop moves on to the next pass.
                        this._logger.LogError(ex, "Failed to protect settings.");
                    }
                }
            }
        }
    }
}
