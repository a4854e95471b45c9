/*
 * Wires settings protection into a web application. AddSettingsProtection registers the scoped
 * save service and the polling background service, and binds each top-level configuration section
 * to its own options model. It also adds a scoped SettingsRoot assembled from per-scope snapshots
 * of all nine models. It then adds secret management from the named section, with its
 * certificate-creation and data-rotation hosted services. AddDecryption is separate: it puts a
 * decrypting configuration source onto a configuration builder.
 */
using System.Text.Json.Serialization;

using Microsoft.Extensions.Options;

using Gallerel.Agent.Boomi.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Extensions;

namespace Gallerel.Libraries.SettingsProtection;

public static class SettingsProtectionExtensions
{
    /// <summary>
    /// settingsSection names only the section handed to AddSecretManagement and does not affect the
    /// other sections bound here; the method must run before the builder is built, since it only
    /// adds service registrations.
    /// </summary>
    public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
    {
        // Register settings services
        builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();
        builder.Services.AddHostedService<ProtectSettingsBackgroundService>();

        // Inject IOptions for SettingsRoot
        builder.Services.Configure<EnvironmentSettingsModel>(model =>
        {
            // Environment holds a single string, so it is read as a value and copied into the
            // model; binding the section directly would look for child keys instead.
            var environment = builder.Configuration.GetSection("Environment")
                .Get<string>();

            model.Environment = environment;
        });
        // The lambda form of Configure does not track configuration reloads, so this change token
        // source lets IOptionsSnapshot pick up a new Environment value; the same pairing is
        // repeated for Version, ConnectionStrings and AllowedHosts.
        builder.Services.AddSingleton<IOptionsChangeTokenSource<EnvironmentSettingsModel>>(
            new ConfigurationChangeTokenSource<EnvironmentSettingsModel>(builder.Configuration
                .GetSection("Environment")));
        builder.Services.Configure<VersionSettingsModel>(model =>
        {
            var version = builder.Configuration.GetSection("Version")
                .Get<string>();

            model.Version = version;
        });
        builder.Services.AddSingleton<IOptionsChangeTokenSource<VersionSettingsModel>>(
            new ConfigurationChangeTokenSource<VersionSettingsModel>(builder.Configuration
                .GetSection("Version")));
        // Object-shaped sections use the section overload of Configure, which registers its own
        // change token source and needs no separate one.
        builder.Services.Configure<AiDiagnosticsSettingsModel>(builder.Configuration
            .GetSection("AiDiagnostics"));

        builder.Services.Configure<SerilogSettingsModel>(builder.Configuration
            .GetSection("Serilog"));

        builder.Services.Configure<Gallerel.Agent.Boomi.Settings.ConnectionStringsSettingsModel>(model =>
        {
            // The section's children are read as a name-to-string dictionary and then set on the
            // model; an absent section gives null.
            var connectionStringsSettings = builder.Configuration
                .GetSection("ConnectionStrings")
                .Get<Dictionary<string, string>>();

            model.ConnectionStrings = connectionStringsSettings;
        });
        builder.Services.AddSingleton<IOptionsChangeTokenSource<Gallerel.Agent.Boomi.Settings.ConnectionStringsSettingsModel>>(
            new ConfigurationChangeTokenSource<Gallerel.Agent.Boomi.Settings.ConnectionStringsSettingsModel>(builder.Configuration
                .GetSection("ConnectionStrings")));

        builder.Services.Configure<Gallerel.Agent.Boomi.Settings.AgentSettingsModel>(builder.Configuration
            .GetSection("Settings"));

        builder.Services.Configure<RelaySettings>(builder.Configuration
            .GetSection("Relay"));

        builder.Services.Configure<AllowedHostsSettingsModel>(model =>
        {
            var allowedHosts = builder.Configuration.GetSection("AllowedHosts")
                .Get<string>();

            model.AllowedHosts = allowedHosts;
        });
        builder.Services.AddSingleton<IOptionsChangeTokenSource<AllowedHostsSettingsModel>>(
            new ConfigurationChangeTokenSource<AllowedHostsSettingsModel>(builder.Configuration
                .GetSection("AllowedHosts")));

        // Each scope gets one SettingsRoot built from snapshots taken in that scope, so all nine
        // parts reflect the same configuration state.
        builder.Services.AddScoped(sp =>
        {
            var environment = sp.GetRequiredService<IOptionsSnapshot<EnvironmentSettingsModel>>().Value;
            var version = sp.GetRequiredService<IOptionsSnapshot<VersionSettingsModel>>().Value;
            var secretManagement = sp.GetRequiredService<IOptionsSnapshot<SecretManagementModel>>().Value;
            var aiDiagnostics = sp.GetRequiredService<IOptionsSnapshot<AiDiagnosticsSettingsModel>>().Value;
            var serilog = sp.GetRequiredService<IOptionsSnapshot<SerilogSettingsModel>>().Value;
            var connectionStrings = sp.GetRequiredService<IOptionsSnapshot<Gallerel.Agent.Boomi.Settings.ConnectionStringsSettingsModel>>().Value;
            var settings = sp.GetRequiredService<IOptionsSnapshot<Gallerel.Agent.Boomi.Settings.AgentSettingsModel>>().Value;
            var relay = sp.GetRequiredService<IOptionsSnapshot<RelaySettings>>().Value;
            var allowedHosts = sp.GetRequiredService<IOptionsSnapshot<AllowedHostsSettingsModel>>().Value;

            return new SettingsRoot(environment, version, secretManagement, aiDiagnostics, serilog,
                connectionStrings, settings, relay, allowedHosts);
        });

        // Add secret management
        builder.Services.AddSecretManagement(builder.Configuration.GetSection(settingsSection));
        // These hosted services run alongside the protection service; rotation relies on the
        // IDataRotationService registered below.
        builder.Services
            .AddHostedService<Gallerel.Libraries.SecretManagement.BackgroundServices
                .AutomaticCertificateCreationBackgroundService>();
        builder.Services
            .AddHostedService<Gallerel.Libraries.SecretManagement.BackgroundServices
                .AutomaticDataRotationBackgroundService>();
        builder.Services
            .AddScoped<Gallerel.Libraries.SecretManagement.Abstractions
                .IDataRotationService, SettingsDataRotationService>();
    }

    /// <summary>
    /// Configuration sources added later win for the same key, so where this is called relative to
    /// the file source decides whether decrypted values take effect.
    /// </summary>
    public static IConfigurationBuilder AddDecryption(this IConfigurationBuilder builder,
        IServiceProvider serviceProvider)
    {
        // The source receives the service provider it builds from, and the builder is returned for
        // chaining.
        builder.Add(new DecryptionConfigurationSource(serviceProvider));
        return builder;
    }
}
