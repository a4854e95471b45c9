/*
 * Wires settings protection into a web application. It registers the scoped save service and the
 * ten-second protection loop, and binds each top-level settings key to its own options model.
 * Those models are composed into a scoped SettingsRoot. It also registers secret management with
 * its certificate-creation and data-rotation background services. SettingsDataRotationService
 * resaves that SettingsRoot, so its contents come from the options configured here. AddDecryption
 * separately appends a configuration source that receives the service provider.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.BackgroundServices;
using Gallerel.Libraries.SecretManagement.Configuration;

using Gallerel.Agent.MessageQueue.Settings;

using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Extensions;

namespace Gallerel.Libraries.SettingsProtection;

public static class SettingsProtectionExtensions
{
    /// <summary>
    /// Must run before the application is built, while builder.Services can still be changed.
    /// settingsSection names the configuration section given to AddSecretManagement.
    /// </summary>
    public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
    {
        builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();
        builder.Services.AddHostedService<ProtectSettingsBackgroundService>();

        // A root key such as Environment holds a single value with no child keys to bind onto
        // model properties, so a lambda reads it directly. A missing key leaves Environment null.
        builder.Services.Configure<EnvironmentSettingsModel>(model =>
        {
            var env = builder.Configuration.GetSection(nameof(EnvironmentSettingsModel.Environment)).Get<string>();
            model.Environment = env;
        });

        // The lambda form of Configure does not watch configuration by itself. This token source
        // ties the options to the Environment key, so IOptionsMonitor consumers recompute the
        // value when that key reloads. The section-based Configure calls below register such a
        // source on their own.
        builder.Services.AddSingleton<IOptionsChangeTokenSource<EnvironmentSettingsModel>>(
            new ConfigurationChangeTokenSource<EnvironmentSettingsModel>(builder.Configuration.GetSection(nameof(EnvironmentSettingsModel.Environment))));

        builder.Services.Configure<VersionSettingsModel>(model =>
        {
            var version = builder.Configuration.GetSection(nameof(VersionSettingsModel.Version)).Get<string>();
            model.Version = version;
        });

        builder.Services.AddSingleton<IOptionsChangeTokenSource<VersionSettingsModel>>(
            new ConfigurationChangeTokenSource<VersionSettingsModel>(builder.Configuration.GetSection(nameof(VersionSettingsModel.Version))));

        // Object sections bind directly, with child keys mapped onto the model's properties.
        builder.Services.Configure<AiDiagnosticsSettingsModel>(
            builder.Configuration.GetSection("AiDiagnostics"));

        builder.Services.Configure<SerilogSettingsModel>(
            builder.Configuration.GetSection("Serilog"));

        builder.Services.Configure<UseLazyLoadingSettingsModel>(model =>
        {
            // Get<bool> yields false when the key is absent, so UseLazyLoading defaults to false.
            var value = builder.Configuration.GetSection(nameof(UseLazyLoadingSettingsModel.UseLazyLoading)).Get<bool>();
            model.UseLazyLoading = value;
        });

        builder.Services.AddSingleton<IOptionsChangeTokenSource<UseLazyLoadingSettingsModel>>(
            new ConfigurationChangeTokenSource<UseLazyLoadingSettingsModel>(builder.Configuration.GetSection(nameof(UseLazyLoadingSettingsModel.UseLazyLoading))));

        builder.Services.Configure<ConnectionStringsSettingsModel>(model =>
        {
            // Each child key under ConnectionStrings becomes a dictionary entry. Without that
            // section the result is null, which SettingsDataRotationService treats as an empty
            // set.
            var values = builder.Configuration.GetSection(nameof(ConnectionStringsSettingsModel.ConnectionStrings)).Get<Dictionary<string, string>>();
            model.ConnectionStrings = values;
        });

        builder.Services.AddSingleton<IOptionsChangeTokenSource<ConnectionStringsSettingsModel>>(
            new ConfigurationChangeTokenSource<ConnectionStringsSettingsModel>(builder.Configuration.GetSection(nameof(ConnectionStringsSettingsModel.ConnectionStrings))));

        builder.Services.Configure<AgentSettingsModel>(
            builder.Configuration.GetSection("Settings"));

        builder.Services.Configure<RelaySettings>(
            builder.Configuration.GetSection("Relay"));

        builder.Services.Configure<AllowedHostsSettingsModel>(model =>
        {
            var value = builder.Configuration.GetSection(nameof(AllowedHostsSettingsModel.AllowedHosts)).Get<string>();
            model.AllowedHosts = value;
        });

        builder.Services.AddSingleton<IOptionsChangeTokenSource<AllowedHostsSettingsModel>>(
            new ConfigurationChangeTokenSource<AllowedHostsSettingsModel>(builder.Configuration.GetSection(nameof(AllowedHostsSettingsModel.AllowedHosts))));

        // Register SettingsRoot
        builder.Services.AddScoped(sp =>
            new SettingsRoot(
                sp.GetRequiredService<IOptionsSnapshot<EnvironmentSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<VersionSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<SecretManagementModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<AiDiagnosticsSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<SerilogSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<UseLazyLoadingSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<AgentSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<RelaySettings>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<AllowedHostsSettingsModel>>().Value
            ));

        // AddSecretManagement is given the configuration section named by settingsSection,
        // SecretManagement by default.
        builder.Services.AddSecretManagement(builder.Configuration.GetSection(settingsSection));
        builder.Services.AddHostedService<AutomaticCertificateCreationBackgroundService>();
        builder.Services.AddHostedService<AutomaticDataRotationBackgroundService>();
        // Scoped like the save service and SettingsRoot, which it resolves through its own scope
        // factory.
        builder.Services.AddScoped<IDataRotationService, SettingsDataRotationService>();
    }

    public static IConfigurationBuilder AddDecryption(this IConfigurationBuilder builder, IServiceProvider serviceProvider)
    {
        // For equal keys, configuration sources added later take precedence. Values from this
        // source therefore override those of sources added before it.
        builder.Add(new DecryptionConfigurationSource(serviceProvider));
        return builder;
    }
}
