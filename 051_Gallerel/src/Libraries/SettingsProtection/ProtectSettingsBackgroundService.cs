/*
 * Every ten seconds, rereads the settings file under the content root and asks the scoped
 * ISaveProtectedSettingsService to serialize its values. When that output differs from a plain
 * round-trip of the file, it saves the values through the same service. Each pass gets its own DI
 * scope, so the scoped save service is created and disposed per pass. Errors in one pass are
 * logged and the loop goes on, while cancellation ends it.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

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

	/// <summary>
	/// Runs until the host stops. The delay comes first, so the first check happens ten seconds
	/// after start.
	/// </summary>
	protected override async Task ExecuteAsync(CancellationToken stoppingToken)
	{
		while (!stoppingToken.IsCancellationRequested)
		{
			// This sits outside the try, so cancellation during the wait throws out of the loop
			// and ends the service instead of being logged as a failure.
			await Task.Delay(10000, stoppingToken); // 10 second

			using var scope = _serviceProvider.CreateScope();
			try
			{
				var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

        // The path is resolved against the content root, not the current working directory.
        var settingsAsString = await File.ReadAllTextAsync(Path.Combine(_host.ContentRootPath, SettingFileName.Value));

				var settingsObject = JsonSerializer.Deserialize<SettingsRoot>(settingsAsString, SettingsJsonSerializerOptions.JsonSerializerOptions);

        // Round-trips the file with the same serializer options, so whitespace in the file alone
        // does not count as a difference when compared with the save service's output below.
        var stringifySettings = JsonSerializer.Serialize(settingsObject, SettingsJsonSerializerOptions.JsonSerializerOptions);

				// Serializing null just gives the text "null", so this check can come after it.
				// Here, continue still disposes the scope before the next delay.
				if (settingsObject == null)
				{
					_logger.LogError("Settings not found, skipping protection.");
					continue; // Nothing to protect.
				}

				// Scalar values are wrapped in their settings models because the save service
				// takes models, not raw values.
				var environment = new Libraries.Agent.Settings.EnvironmentSettingsModel { Environment = settingsObject.Environment };
				var version = new Libraries.Agent.Settings.VersionSettingsModel { Version = settingsObject.Version };
				var useLazyLoading = new Gallerel.Agent.IBM.Settings.UseLazyLoadingSettingsModel { UseLazyLoading = settingsObject.UseLazyLoading };
				var connectionStrings = new Gallerel.Agent.IBM.Settings.ConnectionStringsSettingsModel { ConnectionStrings = settingsObject.ConnectionStrings };
				var allowedHosts = new Libraries.Agent.Settings.AllowedHostsSettingsModel { AllowedHosts = settingsObject.AllowedHosts };

				var stringifyResult = saveSettingsService.Serialize(
					environment,
					version,
					settingsObject.SecretManagement,
					settingsObject.AiDiagnostics,
					settingsObject.Serilog,
					useLazyLoading,
					connectionStrings,
					settingsObject.Settings,
					settingsObject.Relay,
					allowedHosts);

				// If the service would write any value differently from how the file holds it, the
				// two strings differ and the file is saved. Otherwise nothing is written.
				if (stringifySettings != stringifyResult)
				{
					// Update settings to ensure values are protected.
					// The values object is only used as a source of settings for protection.
					_logger.LogDebug("Settings not protected, protecting now.");

					await saveSettingsService.SaveAsync(
						environment,
						version,
						settingsObject.SecretManagement,
						settingsObject.AiDiagnostics,
						settingsObject.Serilog,
						useLazyLoading,
						connectionStrings,
						settingsObject.Settings,
						settingsObject.Relay,
						allowedHosts);
				}
				else
				{
					_logger.LogDebug("Settings already protected, skipping protection.");
				}
			}
			catch (Exception ex)
			{
				// Every failure lands here, including a missing file or invalid JSON, and the next
				// pass retries.
				_logger.LogError(ex, "Failed to protect settings.");
			}
		}
	}
}
