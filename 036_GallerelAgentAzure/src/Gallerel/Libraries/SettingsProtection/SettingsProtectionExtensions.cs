/*
 * Registers settings protection on a WebApplicationBuilder: the scoped save service, the periodic
 * protection check, and an options model for each top-level settings section. A scoped
 * SettingsRoot is built from those options. Sections read through a lambda get an explicit
 * change-token source so reloads still reach them. Secret management, certificate creation, data
 * rotation and a settings-specific rotation service are also wired up. AddDecryption separately
 * adds a configuration source that is handed a service provider.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.BackgroundServices;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Extensions;
using Microsoft.Extensions.Options;


namespace Gallerel.Libraries.SettingsProtection;

public static class SettingsProtectionExtensions
{
    /// <summary>
    /// settingsSection names only the configuration section passed to AddSecretManagement. The
    /// other section names here are fixed.
    /// </summary>
    public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
    {
        // Scoped, because ProtectSettingsBackgroundService resolves it from a new scope on each
        // cycle.
        builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();
        builder.Services.AddHostedService<ProtectSettingsBackgroundService>();

        // Environment section
        builder.Services.Configure<EnvironmentSettingsModel>(model =>
        {
            // Reads the section as one string value. This gives null when the Environment key is
            // absent.
            var environment = builder.Configuration.GetSection("Environment").Get<string>();
            model.Environment = environment;
        });
        // The lambda overload of Configure registers no change token, unlike the section overload
        // used for AiDiagnostics. This source lets IOptionsSnapshot and IOptionsMonitor pick up
        // Environment changes after a configuration reload.
        builder.Services.AddSingleton<IOptionsChangeTokenSource<EnvironmentSettingsModel>>(
            new ConfigurationChangeTokenSource<EnvironmentSettingsModel>(
                builder.Configuration.GetSection("Environment")
        ));

        // Version section
        builder.Services.Configure<VersionSettingsModel>(model =>
        {
            var version = builder.Configuration.GetSection("Version").Get<string>();
            model.Version = version;
        });
        builder.Services.AddSingleton<IOptionsChangeTokenSource<VersionSettingsModel>>(
            new ConfigurationChangeTokenSource<VersionSettingsModel>(
                builder.Configuration.GetSection("Version")
        ));

        // The section overload binds matching properties onto the model and registers the change
        // token by itself.
        builder.Services.Configure<AiDiagnosticsSettingsModel>(
            builder.Configuration.GetSection("AiDiagnostics")
        );
        builder.Services.Configure<SerilogSettingsModel>(
              builder.Configuration.GetSection("Serilog")
        );

        // Connection strings section
        builder.Services.Configure<ConnectionStringsSettingsModel>(model =>
        {
            // Each child key of ConnectionStrings becomes a dictionary entry with that child's
            // value, so a child Db with value x becomes Db -> x. The result is null when the
            // section is absent.
            var connectionStrings = builder.Configuration.GetSection("ConnectionStrings").Get<Dictionary<string, string>>();
            model.ConnectionStrings = connectionStrings;
        });
        builder.Services.AddSingleton<IOptionsChangeTokenSource<ConnectionStringsSettingsModel>>(
            new ConfigurationChangeTokenSource<ConnectionStringsSettingsModel>(
                builder.Configuration.GetSection("ConnectionStrings")
        ));


        builder.Services.Configure<AgentSettingsModel>(
            builder.Configuration.GetSection("Settings")
        );
        builder.Services.Configure<RelaySettings>(
                builder.Configuration.GetSection("Relay")
        );

        // Allowed hosts section
        builder.Services.Configure<AllowedHostsSettingsModel>(model =>{
            var allowedHosts = builder.Configuration.GetSection("AllowedHosts").Get<string>();
            model.AllowedHosts = allowedHosts;
        });
        // Same reason as for Environment: without this source, the lambda-configured AllowedHosts
        // value would not refresh on reload.
        builder.Services.AddSingleton<IOptionsChangeTokenSource<AllowedHostsSettingsModel>>(
            new ConfigurationChangeTokenSource<AllowedHostsSettingsModel>(
                builder.Configuration.GetSection("AllowedHosts")
        ));

        // IOptionsSnapshot values are computed once per scope. Each new scope therefore builds a
        // SettingsRoot from the current configuration, while everything inside one scope sees the
        // same values.
        builder.Services.AddScoped(sp =>
        {
            return new SettingsRoot(
                sp.GetRequiredService<IOptionsSnapshot<EnvironmentSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<VersionSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<SecretManagementModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<AiDiagnosticsSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<SerilogSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<AgentSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<RelaySettings>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<AllowedHostsSettingsModel>>().Value);
        });

        // Secret management is configured from the section named by settingsSection, which is
        // SecretManagement unless the caller passes another name.
        builder.Services
            .AddSecretManagement(builder.Configuration.GetSection(settingsSection));

        // Automatic certificate creation and data rotation
        builder.Services.AddHostedService<AutomaticCertificateCreationBackgroundService>();
        // These hosted services are registered after ProtectSettingsBackgroundService, so the host
        // starts them after it.
        builder.Services.AddHostedService<AutomaticDataRotationBackgroundService>();

        // Register settings-specific data rotation service
        builder.Services.AddScoped<IDataRotationService, SettingsDataRotationService>();
    }

    public static IConfigurationBuilder AddDecryption(this IConfigurationBuilder builder, IServiceProvider serviceProvider)
    {
        // The source receives the service provider itself rather than values taken from it. The
        // same builder is returned so calls can be chained.
        builder.Add(new DecryptionConfigurationSource(serviceProvider));

        return builder;
    }
}
