/*
 * Registers the settings-protection pieces on a web application: the scoped file-backed save
 * service and the background loop that uses it, and options for each top-level settings section.
 * It also adds a scoped SettingsRoot assembled from per-scope option snapshots, secret management
 * configured from a chosen section, and the certificate and data rotation background services.
 * Sections holding a single string (Environment, Version, AllowedHosts) are read with a delegate
 * and given an explicit change-token source, while object sections are bound directly.
 * AddDecryption separately adds a decryption configuration source built around a service provider.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.BackgroundServices;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Extensions;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// This class provides extension methods for the WebApplicationBuilder class.
/// </summary>
public static class SettingsProtectionExtensions
{
    /// <summary>
    /// Use Protected Settings, that support configuration of encryption and decryption of values.
    /// </summary>
    /// <param name="builder">The WebApplicationBuilder instance.</param>
    /// <param name="settingsSection">The configuration section for SecretManagement Settings</param>
    public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
    {
        // Scoped, so the background loop resolves it through the scope it creates on each pass.
        builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();

        // Add background service to protect settings
        builder.Services.AddHostedService<ProtectSettingsBackgroundService>();

        // Environment is a scalar value rather than an object, so it is read as a string into the
        // wrapper model instead of being bound as a section.
        builder.Services.Configure<EnvironmentSettingsModel>(model =>
        {
            var environment = builder.Configuration.GetSection("Environment").Get<string>();
            model.Environment = environment;
        });
        // The delegate form of Configure registers no change-token source, so this one is added to
        // let IOptionsMonitor consumers see reloads of the Environment value.
        builder.Services.AddSingleton<IOptionsChangeTokenSource<EnvironmentSettingsModel>>(new ConfigurationChangeTokenSource<EnvironmentSettingsModel>(builder.Configuration.GetSection("Environment")));

        // Same scalar pattern as Environment, applied to the Version value.
        builder.Services.Configure<VersionSettingsModel>(model =>
        {
            var environment = builder.Configuration.GetSection("Version").Get<string>();
            model.Version = environment;
        });
        builder.Services.AddSingleton<IOptionsChangeTokenSource<VersionSettingsModel>>(new ConfigurationChangeTokenSource<VersionSettingsModel>(builder.Configuration.GetSection("Version")));

        // Object sections bind directly; this overload registers its own change-token source, so
        // no extra registration follows these four.
        builder.Services.Configure<AiDiagnosticsSettingsModel>(builder.Configuration.GetSection("AiDiagnostics"));

        builder.Services.Configure<SerilogSettingsModel>(builder.Configuration.GetSection("Serilog"));

        builder.Services.Configure<AgentSettingsModel>(builder.Configuration.GetSection("Settings"));

        builder.Services.Configure<RelaySettings>(builder.Configuration.GetSection("Relay"));

        // AllowedHosts is also read as one string, so whatever text the key holds reaches the
        // model as is.
        builder.Services.Configure<AllowedHostsSettingsModel>(model =>
        {
            var allowedHosts = builder.Configuration.GetSection("AllowedHosts").Get<string>();
            model.AllowedHosts = allowedHosts;
        });
        builder.Services.AddSingleton<IOptionsChangeTokenSource<AllowedHostsSettingsModel>>(new ConfigurationChangeTokenSource<AllowedHostsSettingsModel>(builder.Configuration.GetSection("AllowedHosts")));

        // Add SettingsRoot
        builder.Services.AddScoped(sp => new SettingsRoot(
            sp.GetRequiredService<IOptionsSnapshot<EnvironmentSettingsModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<VersionSettingsModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<SecretManagementModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<AiDiagnosticsSettingsModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<SerilogSettingsModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<AgentSettingsModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<RelaySettings>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<AllowedHostsSettingsModel>>().Value));

        // This package has its own configuration settings.
        builder.Services.AddSecretManagement(builder.Configuration.GetSection(settingsSection));

        // This implements the rotation of secrets.
        builder.Services.AddHostedService<AutomaticCertificateCreationBackgroundService>();
        // Both rotation services run for the application's lifetime, alongside the protection loop
        // registered above.
        builder.Services.AddHostedService<AutomaticDataRotationBackgroundService>();
        builder.Services.AddScoped<IDataRotationService, SettingsDataRotationService>();
    }

    /// <summary>
    /// Add decryption to the configuration system, used by the agent to decrypt the protected settings.
    /// </summary>
    /// <param name="builder">The configuration builder</param>
    /// <param name="serviceProvider">The service provider</param>
    /// <returns>The same configuration builder.</returns>
    public static IConfigurationBuilder AddDecryption(this IConfigurationBuilder builder, IServiceProvider serviceProvider)
    {
        // The source is constructed around the provider passed in, and returning the builder lets
        // calls chain.
        builder.Add(new DecryptionConfigurationSource(serviceProvider));
        return builder;
    }
}
