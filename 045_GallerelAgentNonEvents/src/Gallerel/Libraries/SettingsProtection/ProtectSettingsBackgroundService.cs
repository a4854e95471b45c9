/*
 * Every ten seconds, a scoped pass reads the raw settings file, rebuilds the settings models from
 * it, and compares a reserialized copy with what the save service's Serialize produces for those
 * models. When the two strings differ, SaveAsync is called with the same models; otherwise the
 * pass only logs. Any failure in a pass is logged and the loop waits for the next one.
 */
using System.Text.Json;

using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

using ConnectionStringsSettingsModel = Gallerel.Agent.NonEvents.Settings.ConnectionStringsSettingsModel;
using UseLazyLoadingSettingsModel = Gallerel.Agent.NonEvents.Settings.UseLazyLoadingSettingsModel;

namespace Gallerel.Libraries.SettingsProtection;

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
		// Cancellation during the delay throws out of Task.Delay, before the try, so it ends the
		// method instead of being logged as a failed pass.
		while (!stoppingToken.IsCancellationRequested)
		{
			await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken);

			using IServiceScope scope = _serviceProvider.CreateScope();
			try
			{
				ISaveProtectedSettingsService saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();


				// We want to save the settings without "expanded" variables.
				// Therefore we read the raw settings file.
				string json = await File.ReadAllTextAsync(Path.Combine(_host.ContentRootPath, SettingFileName.Value));
				// Deserialize returns null when the file holds the JSON literal null, which the
				// check below catches.
				SettingsRoot settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(json, SettingsJsonSerializerOptions.JsonSerializerOptions);
				// The file is compared in reserialized form rather than as raw text, so its
				// comparison side comes out of the same serializer and options as a normal round
				// trip.
				string serialized = JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);

				if (settingsRoot == null)
				{
					_logger.LogError("Settings not found, skipping protection.");
					continue;
				}

				// Convert back to the original models
				EnvironmentSettingsModel environmentSettingsModel = new() { Environment = settingsRoot.Environment };
				VersionSettingsModel versionSettingsModel = new() { Version = settingsRoot.Version };
				UseLazyLoadingSettingsModel useLazyLoadingSettingsModel = new() { UseLazyLoading = settingsRoot.UseLazyLoading };
				ConnectionStringsSettingsModel connectionStringsSettingsModel = new() { ConnectionStrings = settingsRoot.ConnectionStrings };
				AllowedHostsSettingsModel allowedHostsSettingsModel = new() { AllowedHosts = settingsRoot.AllowedHosts };

				string protectedsettingsPath = saveSettingsService.Serialize(
						environmentSettingsModel,
						versionSettingsModel,
						settingsRoot.SecretManagement,
						settingsRoot.AiDiagnostics,
						settingsRoot.Serilog,
						useLazyLoadingSettingsModel,
						connectionStringsSettingsModel,
						settingsRoot.Settings,
						settingsRoot.Relay,
						allowedHostsSettingsModel
					);

				// Equal strings mean the file already matches what the service would write, so
				// nothing is saved; any difference, such as a value not yet in protected form,
				// triggers SaveAsync with the same ten arguments.
				if (serialized != protectedsettingsPath)
				{
					_logger.LogDebug("Settings not protected, protecting now.");
					await saveSettingsService.SaveAsync(
						environmentSettingsModel,
						versionSettingsModel,
						settingsRoot.SecretManagement,
						settingsRoot.AiDiagnostics,
						settingsRoot.Serilog,
						useLazyLoadingSettingsModel,
						connectionStringsSettingsModel,
						settingsRoot.Settings,
						settingsRoot.Relay,
						allowedHostsSettingsModel
					);
				}
				else
				{
					_logger.LogDebug("Settings already protected, skipping protection.");
				}
			}
#pragma warning disable CA1031 // Do not catch general exception types
			catch (Exception exception)
			{
				_logger.LogError(exception, "Failed to protect settings.");
			}
		}
	}
}
