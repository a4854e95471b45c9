/*
 * Every ten seconds, reads the settings file from the content root and deserializes it into
 * SettingsRoot. It then asks the scoped ISaveProtectedSettingsService to render the same ten
 * values as text, and compares that text with the file's content re-serialized under the same
 * options. If they differ, SaveAsync is called with those values; if they match, nothing is
 * written. Each pass runs in a fresh DI scope, and an exception inside a pass is logged so the
 * loop keeps going.
 */
using Microsoft.AspNetCore.Hosting;

using System.Text.Json;

namespace Gallerel.Libraries.SettingsProtection;

using System.Threading.Tasks;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Settings;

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
            // The delay comes before the work, so the file is first examined ten seconds after
            // start. It sits outside the try block: when stopping is requested the delay throws
            // OperationCanceledException, which ends ExecuteAsync instead of being logged as a
            // failed pass.
            await Task.Delay(10000, stoppingToken);

            // ISaveProtectedSettingsService is registered as scoped, so it is resolved from a
            // scope that lasts one pass. The using disposes that scope at the end of each
            // iteration, including when continue skips the rest of the pass.
            using (var scope = _serviceProvider.CreateScope())
            {
                try
                {
                    var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

                    var settingsFilePath = Path.Combine(_host.ContentRootPath, SettingFileName.Value);
                    var settingsJson = await File.ReadAllTextAsync(settingsFilePath);

                    var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(settingsJson, SettingsJsonSerializerOptions.JsonSerializerOptions);

                    // Round-tripping the file through the same serializer options makes both sides
                    // of the comparison below come from one serializer. Formatting or key order in
                    // the file alone therefore does not cause a difference; only content that
                    // Serialize renders differently does.
                    var settingsRootJson = JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);

                    if (settingsRoot == null)
                    {
                        _logger.LogError("Settings not found, skipping protection.");
                        continue;
                    }

                    // The scalar fields are wrapped back into their model types because Serialize
                    // and SaveAsync take the model objects. SettingsRoot's constructor unwraps the
                    // same models.
                    var environmentSettingsModelCopy = new EnvironmentSettingsModel { Environment = settingsRoot.Environment };
                    var versionSettingsModelCopy = new VersionSettingsModel { Version = settingsRoot.Version };
                    var useLazyLoadingSettingsModelCopy = new UseLazyLoadingSettingsModel { UseLazyLoading = settingsRoot.UseLazyLoading };
                    var connectionStringsSettingsModelCopy = new ConnectionStringsSettingsModel { ConnectionStrings = settingsRoot.ConnectionStrings };
                    var allowedHostsSettingsModelModelCopy = new AllowedHostsSettingsModel { AllowedHosts = settingsRoot.AllowedHosts };

                    var protectedSettings = saveSettingsService.Serialize(
                        environmentSettingsModelCopy,
                        versionSettingsModelCopy,
                        settingsRoot.SecretManagement,
                        settingsRoot.AiDiagnostics,
                        settingsRoot.Serilog,
                        useLazyLoadingSettingsModelCopy,
                        connectionStringsSettingsModelCopy,
                        settingsRoot.Settings,
                        settingsRoot.Relay,
                        allowedHostsSettingsModelModelCopy);

                    // Any character of difference triggers SaveAsync with exactly the arguments
                    // just passed to Serialize. Once the file equals what Serialize produces, each
                    // later pass logs and skips.
                    if (settingsRootJson != protectedSettings)
                    {
                        _logger.LogDebug("Settings not protected, protecting now.");
                        await saveSettingsService.SaveAsync(
                            environmentSettingsModelCopy,
                            versionSettingsModelCopy,
                            settingsRoot.SecretManagement,
                            settingsRoot.AiDiagnostics,
                            settingsRoot.Serilog,
                            useLazyLoadingSettingsModelCopy,
                            connectionStringsSettingsModelCopy,
                            settingsRoot.Settings,
                            settingsRoot.Relay,
                            allowedHostsSettingsModelModelCopy);
                    }
                    else
                    {
                        _logger.LogDebug("Settings already protected, skipping protection.");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to protect settings.");
                }
            }
        }
    }
}
