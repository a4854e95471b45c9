/*
 * Registers the settings-protection pieces on a web application builder: the scoped save service
 * and the periodic protection service. It adds one options binding per top-level settings section
 * and a scoped SettingsRoot assembled from those options. It also wires secret management to a
 * chosen section, its two background services and a settings-specific data rotation service.
 * Options bound through a lambda get an explicit change-token source so they still refresh when
 * configuration reloads. A second extension appends a decryption configuration source that is
 * handed a service provider.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.Agent.IBM.Settings;
using Gallerel.Libraries.SecretManagement.Extensions;

using System;

namespace Gallerel.Libraries.SettingsProtection;

public static class SettingsProtectionExtensions
{
	/// <summary>
	/// settingsSection only selects the section passed to AddSecretManagement. Every other section
	/// name is fixed.
	/// </summary>
	public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
	{
		// Add ISaveService
		builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();

		// ProtectSettingsBackgroundService will protect appsettings.json after 10 seconds if not already protected.
		builder.Services.AddHostedService<ProtectSettingsBackgroundService>();

		// Environment
		builder.Services.Configure<Gallerel.Libraries.Agent.Settings.EnvironmentSettingsModel>(model =>
		{
			// The lambda runs when options are built, not here, so it reads the configuration
			// current at that moment. Get<string> yields null if the section is missing.
			var environment = builder.Configuration.GetSection("Environment").Get<string>();
			model.Environment = environment;
		});
		// Configure with a lambda, unlike Configure with a section, registers no change token.
		// Without this line, IOptionsSnapshot and IOptionsMonitor would keep stale values after a
		// reload.
		builder.Services.AddSingleton<IOptionsChangeTokenSource<Gallerel.Libraries.Agent.Settings.EnvironmentSettingsModel>>(new ConfigurationChangeTokenSource<Gallerel.Libraries.Agent.Settings.EnvironmentSettingsModel>(builder.Configuration.GetSection("Environment")));

		// Version
		builder.Services.Configure<Gallerel.Libraries.Agent.Settings.VersionSettingsModel>(model =>
		{
			var version = builder.Configuration.GetSection("Version").Get<string>();
			model.Version = version;
		});
		builder.Services.AddSingleton<IOptionsChangeTokenSource<Gallerel.Libraries.Agent.Settings.VersionSettingsModel>>(new ConfigurationChangeTokenSource<Gallerel.Libraries.Agent.Settings.VersionSettingsModel>(builder.Configuration.GetSection("Version")));

		// AiDiagnostics
		builder.Services.Configure<Gallerel.Libraries.Agent.Settings.AiDiagnosticsSettingsModel>(builder.Configuration.GetSection("AiDiagnostics"));

		// Serilog
		builder.Services.Configure<Gallerel.Libraries.Agent.Settings.SerilogSettingsModel>(builder.Configuration.GetSection("Serilog"));

		// UseLazyLoading (IBM-specific)
		builder.Services.Configure<UseLazyLoadingSettingsModel>(model =>
		{
			// A missing UseLazyLoading key yields false.
			var useLazyLoading = builder.Configuration.GetSection("UseLazyLoading").Get<bool>();
			model.UseLazyLoading = useLazyLoading;
		});
		builder.Services.AddSingleton<IOptionsChangeTokenSource<UseLazyLoadingSettingsModel>>(new ConfigurationChangeTokenSource<UseLazyLoadingSettingsModel>(builder.Configuration.GetSection("UseLazyLoading")));

		// ConnectionStrings (IBM-specific)
		builder.Services.Configure<ConnectionStringsSettingsModel>(model =>
		{
			// This is null when the section has no entries, so model.ConnectionStrings can be
			// null.
			var connectionStrings = builder.Configuration.GetSection("ConnectionStrings").Get<System.Collections.Generic.Dictionary<string, string>>();
			model.ConnectionStrings = connectionStrings;
		});
		builder.Services.AddSingleton<IOptionsChangeTokenSource<ConnectionStringsSettingsModel>>(new ConfigurationChangeTokenSource<ConnectionStringsSettingsModel>(builder.Configuration.GetSection("ConnectionStrings")));

		// Settings (IBM-specific)
		builder.Services.Configure<AgentSettingsModel>(builder.Configuration.GetSection("Settings"));

		// Relay
		builder.Services.Configure<Gallerel.Libraries.Agent.Settings.RelaySettings>(builder.Configuration.GetSection("Relay"));

    // AllowedHosts
    builder.Services.Configure<Gallerel.Libraries.Agent.Settings.AllowedHostsSettingsModel>(model =>
    {
      var allowedHosts = builder.Configuration.GetSection("AllowedHosts").Get<string>();
      model.AllowedHosts = allowedHosts;
    });
    builder.Services.AddSingleton<IOptionsChangeTokenSource<Gallerel.Libraries.Agent.Settings.AllowedHostsSettingsModel>>(new ConfigurationChangeTokenSource<Gallerel.Libraries.Agent.Settings.AllowedHostsSettingsModel>(builder.Configuration.GetSection("AllowedHosts")));

		// Scoped and built from IOptionsSnapshot, so each scope, such as each request or each
		// background pass, sees the values current when it first resolves SettingsRoot.
		builder.Services.AddScoped(sp => new SettingsRoot(
			sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.EnvironmentSettingsModel>>().Value,
			sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.VersionSettingsModel>>().Value,
			sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel>>().Value,
			sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.AiDiagnosticsSettingsModel>>().Value,
			sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.SerilogSettingsModel>>().Value,
			sp.GetRequiredService<IOptionsSnapshot<UseLazyLoadingSettingsModel>>().Value,
			sp.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value,
			sp.GetRequiredService<IOptionsSnapshot<AgentSettingsModel>>().Value,
			sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.RelaySettings>>().Value,
			sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.AllowedHostsSettingsModel>>().Value
		));

		// Uses the section named by settingsSection, "SecretManagement" by default.
		builder.Services.AddSecretManagement(
			builder.Configuration.GetSection(settingsSection)
		);

		// Start a background service to automatically create new certificates and rotate secrets.
		builder.Services.AddHostedService<Gallerel.Libraries.SecretManagement.BackgroundServices.AutomaticCertificateCreationBackgroundService>();
		builder.Services.AddHostedService<Gallerel.Libraries.SecretManagement.BackgroundServices.AutomaticDataRotationBackgroundService>();

		// Scoped, so there is one instance per DI scope. Consumers have to resolve it from a scope
		// rather than from the root provider when scope validation is on.
		builder.Services.AddScoped<Gallerel.Libraries.SecretManagement.Abstractions.IDataRotationService, SettingsDataRotationService>();
	}

	/// <summary>
	/// Wraps the given service provider in a DecryptionConfigurationSource and appends it. Later
	/// sources take precedence over earlier ones for the same key. Returns the same builder for
	/// chaining.
	/// </summary>
	public static IConfigurationBuilder AddDecryption(
		this IConfigurationBuilder builder, IServiceProvider serviceProvider)
	{
		builder.Add(new DecryptionConfigurationSource(serviceProvider));

		return builder;
	}
}
