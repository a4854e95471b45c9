/*
 * Wires settings protection into a web application. It registers the scoped save service and the
 * background loop that uses it, and binds each top-level settings section to its option model. It
 * composes those models into a scoped SettingsRoot and adds secret management with its
 * certificate-creation and data-rotation services. AddDecryption separately lets a configuration
 * builder include a decryption source that receives the service provider.
 */
using System;
using System.Collections.Generic;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.BackgroundServices;
using Gallerel.Libraries.SecretManagement.Extensions;

using IConfiguration = Microsoft.Extensions.Configuration.IConfiguration;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Agent.LogFileParser.Settings;

namespace Gallerel.Libraries.SettingsProtection;

public static class SettingsProtectionExtensions
{
    /// <summary>
    /// settingsSection names only the configuration section handed to AddSecretManagement; every
    /// other section name is fixed.
    /// </summary>
    public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
    {
        builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();

        builder.Services.AddHostedService<ProtectSettingsBackgroundService>();

        // Environment is a single string value, not an object with child keys, so it is read
        // directly with Get<string> instead of through the section-binding overload of Configure.
        builder.Services.Configure<EnvironmentSettingsModel>(model =>
        {
            var result = builder.Configuration.GetSection("Environment").Get<string>();

            model.Environment = result;
        });

        // The lambda overload of Configure registers no change token. This source makes option
        // snapshots and monitors recompute the model when the Environment section reloads, and the
        // same pairing follows for Version, ConnectionStrings and AllowedHosts.
        builder.Services.AddSingleton<IOptionsChangeTokenSource<EnvironmentSettingsModel>>(new ConfigurationChangeTokenSource<EnvironmentSettingsModel>(builder.Configuration.GetSection("Environment")));

        builder.Services.Configure<VersionSettingsModel>(model =>
        {
            var result = builder.Configuration.GetSection("Version").Get<string>();

            model.Version = result;
        });

        builder.Services.AddSingleton<IOptionsChangeTokenSource<VersionSettingsModel>>(new ConfigurationChangeTokenSource<VersionSettingsModel>(builder.Configuration.GetSection("Version")));

        // The section overload binds child keys onto the model's properties and registers its own
        // change token source, so no separate registration is needed.
        builder.Services.Configure<AiDiagnosticsSettingsModel>(builder.Configuration.GetSection("AiDiagnostics"));
        builder.Services.Configure<SerilogSettingsModel>(builder.Configuration.GetSection("Serilog"));

        builder.Services.Configure<ConnectionStringsSettingsModel>(model =>
        {
            // ConnectionStrings is read as a name-to-string dictionary. When the section is
            // absent, Get returns null and the model receives null.
            var result = builder.Configuration.GetSection("ConnectionStrings").Get<Dictionary<string, string>>();

            model.ConnectionStrings = result;
        });
        builder.Services.AddSingleton<IOptionsChangeTokenSource<ConnectionStringsSettingsModel>>(new ConfigurationChangeTokenSource<ConnectionStringsSettingsModel>(builder.Configuration.GetSection("ConnectionStrings")));

        builder.Services.Configure<AgentSettingsModel>(builder.Configuration.GetSection("Settings"));
        builder.Services.Configure<RelaySettings>(builder.Configuration.GetSection("Relay"));

        builder.Services.Configure<AllowedHostsSettingsModel>(model =>
        {
            var result = builder.Configuration.GetSection("AllowedHosts").Get<string>();

            model.AllowedHosts = result;
        });
        builder.Services.AddSingleton<IOptionsChangeTokenSource<AllowedHostsSettingsModel>>(new ConfigurationChangeTokenSource<AllowedHostsSettingsModel>(builder.Configuration.GetSection("AllowedHosts")));

        // SettingsRoot is scoped and built from IOptionsSnapshot values, so each scope sees
        // configuration as it stood when that scope resolved the snapshots. The arguments follow
        // the same section order the background service passes to Serialize and SaveAsync.
        builder.Services.AddScoped(sp =>
        {
            return new SettingsRoot(
                    sp.GetRequiredService<IOptionsSnapshot<EnvironmentSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<VersionSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<AiDiagnosticsSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<SerilogSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<AgentSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<RelaySettings>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<AllowedHostsSettingsModel>>().Value
               );
        });

        // Secret management is bound to the chosen section, and the hosted services for
        // certificate creation and data rotation are registered after it.
        builder.Services.AddSecretManagement(builder.Configuration.GetSection(settingsSection));
        builder.Services.AddHostedService<AutomaticCertificateCreationBackgroundService>();
        builder.Services.AddHostedService<AutomaticDataRotationBackgroundService>();

        builder.Services.AddScoped<IDataRotationService, SettingsDataRotationService>();
    }




    /// <summary>
    /// The source is constructed with the given service provider, and the same builder is returned
    /// so calls can be chained.
    /// </summary>
    public static IConfigurationBuilder AddDecryption(this IConfigurationBuilder builder, IServiceProvider serviceProvider)
    {
        builder.Add(new DecryptionConfigurationSource(serviceProvider));

        return builder;
    }
}
