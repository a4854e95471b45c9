/*
 * Every ten seconds, reads Settings.json from the content root, passes the agent settings through
 * the protection service, and writes them back only when protection changed them. A change is
 * detected by comparing the JSON serialization taken before Protect with the one taken after. A
 * failure in one cycle is logged and the loop goes on until the stopping token is cancelled.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.Core.Abstractions;

using System.Text.Json;


namespace Gallerel.Agent.PickupService.Core.Models;

public class SettingsModelProtectSettingsBackgroundService : BackgroundService
{
    private readonly ILogger<SettingsModelProtectSettingsBackgroundService> _logger;
    private readonly ISaveSettingsService<SettingsModel> _saveSettingsService;
    private readonly Gallerel.Agent.Core.ISettingsProtectionService<SettingsModel> _settingsprotectionservice;
    private readonly IWebHostEnvironment _host;

    public SettingsModelProtectSettingsBackgroundService(
        ILogger<SettingsModelProtectSettingsBackgroundService> logger,
        ISaveSettingsService<SettingsModel> saveSettingsService,
        Gallerel.Agent.Core.ISettingsProtectionService<SettingsModel> settingsprotectionservice,
        IWebHostEnvironment host)
    {
        _logger = logger;
        _saveSettingsService = saveSettingsService;
        _settingsprotectionservice = settingsprotectionservice;
        _host = host;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The delay comes first, so the first check runs ten seconds after start; cancellation
            // during the delay throws and ends ExecuteAsync.
            await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken);

            try
            {
                var json = await File.ReadAllTextAsync(
                    Path.Combine(_host.ContentRootPath, "Settings.json"));

                var settingsModel = JsonSerializer
                    .Deserialize<AgentSettingsModel<SettingsModel, Gallerel.Agent.Core.Models.Settings.LogLevelModel>>(json)
                    .AgentSettings;

                // Serialized before Protect, so this text is the baseline that reflects the
                // settings as read from the file.
                var settingsAsText = JsonSerializer.Serialize(settingsModel);

                if (settingsModel == null)
                {
                    _logger.LogError("Settings not found, skipping protection.");
                    continue;
                }

                settingsModel = _settingsprotectionservice.Protect(settingsModel);

                var checkModifiedSettingsAsText = JsonSerializer.Serialize(settingsModel);

                // Equal text means protection had nothing to change, so the file is not rewritten.
                if (settingsAsText != checkModifiedSettingsAsText)
                {
                    _logger.LogDebug("Settings not protected, protecting now.");

                    await _saveSettingsService.SaveAsync(
                        settingsModel,
                        Path.Combine(_host.ContentRootPath, "Settings.json"));
                }
            }
            catch (Exception ex)
            {
                // Catching here keeps one failed read, parse or save from stopping the service.
                _logger.LogError(ex, "Failed to protect settings.");
            }
        }
    }
}
