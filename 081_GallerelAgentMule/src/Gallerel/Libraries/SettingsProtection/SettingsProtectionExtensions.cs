/*
 * Registers everything that keeps the settings file protected. This covers the file-writing save
 * service, the periodic protection service, one options model per top-level section of the file,
 * and a scoped SettingsRoot assembled from those options. It also adds secret management with its
 * certificate creation and data rotation services, and the settings rotation service.
 * AddDecryption is separate: it adds a configuration source to the builder it is called on.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Mule.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Extensions;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Extension methods for adding settings protection services to the application.
/// </summary>
public static class SettingsProtectionExtensions
{
    /// <summary>
    /// Adds settings protection services to the application.
    /// </summary>
    /// <param name="builder">Application host context.</param>
    /// <param name="settingsSection">Settings section.</param>
    public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
    {
        // The service is scoped, so the background services resolve it inside a scope they create.
        builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();
        builder.Services.AddHostedService<ProtectSettingsBackgroundService>();

        // Environment is a plain string at the root, so it is bound by hand into a wrapper model
        // rather than by section binding.
        builder.Services.Configure<EnvironmentSettingsModel>(model =>
        {
            var environment = builder.Configuration.GetSection("Environment").Get<string?>();
            model.Environment = environment;

        });

        // Configure with a lambda registers no change token, so without this source
        // IOptionsMonitor would keep its first value after the file changes; this source ties its
        // cache to reloads of the section.
        builder.Services.AddSingleton<IOptionsChangeTokenSource<EnvironmentSettingsModel>>(new ConfigurationChangeTokenSource<EnvironmentSettingsModel>(builder.Configuration.GetSection("Environment")));

        builder.Services.Configure<VersionSettingsModel>(model =>
        {
            var environment = builder.Configuration.GetSection("Version").Get<string?>();
            model.Version = environment;

        });

        builder.Services.AddSingleton<IOptionsChangeTokenSource<VersionSettingsModel>>(new ConfigurationChangeTokenSource<VersionSettingsModel>(builder.Configuration.GetSection("Version")));


        // Sections that are JSON objects bind directly, and Configure with a section also
        // registers its change token.
        builder.Services.Configure<AiDiagnosticsSettingsModel>(builder.Configuration.GetSection("AiDiagnostics"));

        builder.Services.Configure<SerilogSettingsModel>(builder.Configuration.GetSection("Serilog"));

        builder.Services.Configure<ConnectionStringsSettingsModel>(model =>
        {
            // A missing ConnectionStrings section yields null, which SettingsRoot then holds, so
            // the key is left out when it is serialized.
            var connectionStrings = builder.Configuration.GetSection("ConnectionStrings")
                .Get<Dictionary<string, string>>();
            model.ConnectionStrings = connectionStrings;

        });

        builder.Services.AddSingleton<IOptionsChangeTokenSource<ConnectionStringsSettingsModel>>(new ConfigurationChangeTokenSource<ConnectionStringsSettingsModel>(builder.Configuration.GetSection("ConnectionStrings")));


        builder.Services.Configure<AgentSettingsModel>(builder.Configuration.GetSection("Settings"));


        builder.Services.Configure<RelaySettings>(builder.Configuration.GetSection("Relay"));

        builder.Services.Configure<AllowedHostsSettingsModel>(model =>
        {
            var allowedHosts = builder.Configuration.GetSection("AllowedHosts")
                .Get<string?>();
            model.AllowedHosts = allowedHosts;

        });

        builder.Services.AddSingleton<IOptionsChangeTokenSource<AllowedHostsSettingsModel>>(new ConfigurationChangeTokenSource<AllowedHostsSettingsModel>(builder.Configuration.GetSection("AllowedHosts")));


        // Built per scope from IOptionsSnapshot values, so a scope sees the configuration as it
        // stood when the root was first resolved there. This is the object
        // SettingsDataRotationService saves.
        builder.Services.AddScoped<SettingsRoot>(sp =>
        {
            var EnvironmentSettings = sp.GetRequiredService<IOptionsSnapshot<EnvironmentSettingsModel?>>().Value;
            var versionSettings = sp.GetRequiredService<IOptionsSnapshot<VersionSettingsModel?>>().Value;

            var SecretManagementOptions = sp.GetRequiredService<IOptionsSnapshot<SecretManagementModel>>().Value;
            var aiDiagnosticsSettings = sp.GetRequiredService<IOptionsSnapshot<AiDiagnosticsSettingsModel>>().Value;
            var serilogSettings= sp.GetRequiredService<IOptionsSnapshot<SerilogSettingsModel>>().Value;

            var connectionSettings = sp.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value;
            var agentSettings= sp.GetRequiredService<IOptionsSnapshot<AgentSettingsModel>>().Value;
            var relaySettings= sp.GetRequiredService<IOptionsSnapshot<RelaySettings>>().Value;
            var allowedHostsSettings= sp.GetRequiredService<IOptionsSnapshot<AllowedHostsSettingsModel?>>().Value;

            // The constructor reads through the environment, version, connection strings and
            // allowed hosts models; options values are created instances, so these are not null.
            return new SettingsRoot(
                EnvironmentSettings, 
                versionSettings, 
                SecretManagementOptions, 
                aiDiagnosticsSettings,
                serilogSettings,
                connectionSettings,
                agentSettings,
                relaySettings,
                allowedHostsSettings);
        });

        // Add SecretManagement

        builder.Services.AddSecretManagement(builder.Configuration.GetSection(settingsSection));
        builder.Services.AddHostedService<SecretManagement.BackgroundServices.AutomaticCertificateCreationBackgroundService>();
        builder.Services.AddHostedService<SecretManagement.BackgroundServices.AutomaticDataRotationBackgroundService>();

        // Register the settings data rotation service
        builder.Services.AddScoped<Libraries.SecretManagement.Abstractions.IDataRotationService, SettingsDataRotationService>();
    }

    /// <summary>
    /// Adds a decryption configuration source.
    /// </summary>
    /// <param name="builder">Builder responsible for setting up the host.</param>
    /// <param name="serviceProvider">Service provider.</param>
    public static IConfigurationBuilder AddDecryption(this IConfigurationBuilder builder, IServiceProvider serviceProvider)
    {
        // Returns the same builder so calls can be chained.
        builder.Add(new DecryptionConfigurationSource(serviceProvider));
        return builder;
    }
}
