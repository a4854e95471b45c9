/*
 * Registers the settings-protection services and bindings: each top-level settings section becomes
 * an options type, a scoped SettingsRoot is assembled from options snapshots, and secret
 * management with its certificate-creation and data-rotation hosted services is added.
 * SettingsRoot mirrors the settings file's top-level shape, so the background service can
 * deserialize the raw file into it directly. AddDecryption separately plugs a decryption source
 * into a configuration builder using a given service provider.
 */
using System.Text.Json;

using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.BackgroundServices;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Extensions;

using ConnectionStringsSettingsModel = Gallerel.Agent.NonEvents.Settings.ConnectionStringsSettingsModel;
using UseLazyLoadingSettingsModel = Gallerel.Agent.NonEvents.Settings.UseLazyLoadingSettingsModel;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Holds one property per top-level section of the settings file, with scalar sections such as
/// Environment and Version kept as plain values, not wrapper models.
/// </summary>
public class SettingsRoot
{
	/// <summary>
	/// The parameterless constructor is what JsonSerializer uses when the background service
	/// deserializes the raw file.
	/// </summary>
	public SettingsRoot()
	{
	}

	/// <summary>
	/// Unwraps the scalar wrapper models into flat properties and stores the object-valued sections
	/// as given.
	/// </summary>
	public SettingsRoot(EnvironmentSettingsModel environmentSettingsModel,
						VersionSettingsModel versionSettingsModel,
						SecretManagementModel secretManagementModel,
						AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel,
						SerilogSettingsModel serilogSettingsModel,
						UseLazyLoadingSettingsModel useLazyLoadingSettingsModel,
						ConnectionStringsSettingsModel connectionStringsSettingsModel,
						Gallerel.Agent.NonEvents.Settings.AgentSettingsModel agentSettingsModel,
						RelaySettings relaySettings,
						AllowedHostsSettingsModel allowedHostsSettingsModel)
	{
		Environment = environmentSettingsModel.Environment;
		Version = versionSettingsModel.Version;
		SecretManagement = secretManagementModel;
		AiDiagnostics = aiDiagnosticsSettingsModel;
		Serilog = serilogSettingsModel;
		UseLazyLoading = useLazyLoadingSettingsModel.UseLazyLoading;
		ConnectionStrings = connectionStringsSettingsModel.ConnectionStrings;
		Settings = agentSettingsModel;
		Relay = relaySettings;
		AllowedHosts = allowedHostsSettingsModel.AllowedHosts;
	}

	public string Environment { get; set; }
	public string Version { get; set; }
	public SecretManagementModel SecretManagement { get; set; }
	public AiDiagnosticsSettingsModel AiDiagnostics { get; set; }
	public SerilogSettingsModel Serilog { get; set; }
	public bool UseLazyLoading { get; set; }
	public Dictionary<string, string> ConnectionStrings { get; set; }
	public Gallerel.Agent.NonEvents.Settings.AgentSettingsModel Settings { get; set; }
	public RelaySettings Relay { get; set; }
	public string AllowedHosts { get; set; }
}

public static class SettingsProtectionExtensions
{
	public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
	{
		// Scoped to match the per-pass scope the background service creates.
		_ = builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();
		_ = builder.Services.AddHostedService<ProtectSettingsBackgroundService>();
		// Delegate-based Configure does not register a change-token source the way section binding
		// does, so the following AddSingleton adds one, letting options consumers see reloads of
		// Environment.
		_ = builder.Services.Configure<EnvironmentSettingsModel>(model =>
		{
			// Get<string> yields null when the Environment section is absent.
			string environment = builder.Configuration.GetSection("Environment").Get<string>();
			model.Environment = environment;
		});
		_ = builder.Services.AddSingleton<IOptionsChangeTokenSource<EnvironmentSettingsModel>>(
			new ConfigurationChangeTokenSource<EnvironmentSettingsModel>(builder.Configuration.GetSection("Environment"))
		);
		_ = builder.Services.Configure<VersionSettingsModel>(model =>
		{
			string version = builder.Configuration.GetSection("Version").Get<string>();
			model.Version = version;
		});
		_ = builder.Services.AddSingleton<IOptionsChangeTokenSource<VersionSettingsModel>>(
			new ConfigurationChangeTokenSource<VersionSettingsModel>(builder.Configuration.GetSection("Version"))
		);
		_ = builder.Services.Configure<AiDiagnosticsSettingsModel>(builder.Configuration.GetSection("AiDiagnostics"));
		_ = builder.Services.Configure<SerilogSettingsModel>(builder.Configuration.GetSection("Serilog"));
		_ = builder.Services.Configure<UseLazyLoadingSettingsModel>(model =>
		{
			// A missing UseLazyLoading section gives false, the default for bool.
			bool props = builder.Configuration.GetSection("UseLazyLoading").Get<bool>();
			model.UseLazyLoading = props;

		});
		_ = builder.Services.AddSingleton<IOptionsChangeTokenSource<UseLazyLoadingSettingsModel>>(
		new ConfigurationChangeTokenSource<UseLazyLoadingSettingsModel>(builder.Configuration.GetSection("UseLazyLoading"))
		);
		_ = builder.Services.Configure<ConnectionStringsSettingsModel>(model =>
		{
			// Get<Dictionary<string, string>> yields null when the section is missing or empty,
			// and that null is stored as is.
			Dictionary<string, string> connectionStrings = builder.Configuration.GetSection("ConnectionStrings").Get<Dictionary<string, string>>();
			model.ConnectionStrings = connectionStrings;
		});
		_ = builder.Services.AddSingleton<IOptionsChangeTokenSource<ConnectionStringsSettingsModel>>(
					new ConfigurationChangeTokenSource<ConnectionStringsSettingsModel>(builder.Configuration.GetSection("ConnectionStrings"))
		);
		// Settings and Relay are bound directly from their sections, which also wires up their
		// reload tracking.
		_ = builder.Services.Configure<Gallerel.Agent.NonEvents.Settings.AgentSettingsModel>(builder.Configuration.GetSection("Settings"));
		_ = builder.Services.Configure<RelaySettings>(builder.Configuration.GetSection("Relay"));
		_ = builder.Services.Configure<AllowedHostsSettingsModel>(model =>
		{
			string allowedHosts = builder.Configuration.GetSection("AllowedHosts").Get<string>();
			model.AllowedHosts = allowedHosts;
		});
		_ = builder.Services.AddSingleton<IOptionsChangeTokenSource<AllowedHostsSettingsModel>>(
		new ConfigurationChangeTokenSource<AllowedHostsSettingsModel>(builder.Configuration.GetSection("AllowedHosts"))
		);

		// IOptionsSnapshot is scoped, so SettingsRoot must be scoped too; each scope gets the
		// values as they stood when its first snapshot was read. The factory runs only on
		// resolution, so services registered later in this method, such as secret management, are
		// available to it.
		_ = builder.Services.AddScoped(sp => new SettingsRoot(
				sp.GetRequiredService<IOptionsSnapshot<EnvironmentSettingsModel>>().Value,
				sp.GetRequiredService<IOptionsSnapshot<VersionSettingsModel>>().Value,
				sp.GetRequiredService<IOptionsSnapshot<SecretManagementModel>>().Value,
				sp.GetRequiredService<IOptionsSnapshot<AiDiagnosticsSettingsModel>>().Value,
				sp.GetRequiredService<IOptionsSnapshot<SerilogSettingsModel>>().Value,
				sp.GetRequiredService<IOptionsSnapshot<UseLazyLoadingSettingsModel>>().Value,
				sp.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value,
				sp.GetRequiredService<IOptionsSnapshot<Gallerel.Agent.NonEvents.Settings.AgentSettingsModel>>().Value,
				sp.GetRequiredService<IOptionsSnapshot<RelaySettings>>().Value,
				sp.GetRequiredService<IOptionsSnapshot<AllowedHostsSettingsModel>>().Value));

		// The section name defaults to SecretManagement, the same key SettingsRoot maps to its
		// SecretManagement property.
		_ = builder.Services.AddSecretManagement(builder.Configuration.GetSection(settingsSection));
		_ = builder.Services.AddHostedService<AutomaticCertificateCreationBackgroundService>();
		_ = builder.Services.AddHostedService<AutomaticDataRotationBackgroundService>();
		_ = builder.Services.AddScoped<IDataRotationService, SettingsDataRotationService>();
	}

	public static IConfigurationBuilder AddDecryption(this IConfigurationBuilder builder, IServiceProvider serviceProvider)
	{
		// The source is given the service provider to use when its configuration is loaded.
		_ = builder.Add(new DecryptionConfigurationSource(serviceProvider));
		return builder;
	}
}
