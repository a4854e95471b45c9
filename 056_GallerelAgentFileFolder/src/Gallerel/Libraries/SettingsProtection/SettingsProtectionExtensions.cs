/*
 * Binds a web application's configuration into typed options, builds a per-scope aggregate of
 * those options, and adds the services that protect, decrypt and rotate settings.
 * AddSettingsProtection runs on the builder before it is built. It binds sections to option models
 * and registers change-token sources so that root-level scalar values refresh the way bound
 * sections do. It then combines the options snapshots into a scoped SettingsRoot and adds secret
 * management and hosted services. AddDecryption is separate: it plugs a decryption source, holding
 * a given service provider, into a configuration builder.
 */
using Gallerel.Libraries.SettingsProtection;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SecretManagement.BackgroundServices;
using Gallerel.Libraries.SecretManagement.Abstractions;

using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Gallerel.Libraries.SettingsProtection
{
    public static class SettingsProtectionExtensions
    {
        /// <summary>
        /// Adds settings protection services and configuration to the service collection.
        /// </summary>
        /// <param name="builder">The web application builder.</param>
        /// <param name="settingsSection">The configuration section name to bind settings from. Default is "SecretManagement".</param>
        public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
        {
            // Register protection services
            builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();
            builder.Services.AddHostedService<ProtectSettingsBackgroundService>();

            // Register the settings strongly-typed options
            // Note: Environment and Version are configured at the root level of appsettings.json, not under a section.
            // We use configuration sources for them.
            builder.Services.Configure<Gallerel.Libraries.Agent.Settings.EnvironmentSettingsModel>(model =>
            {
                // The lambda reads builder.Configuration each time the options are built, not once
                // at registration, so an IOptionsSnapshot in a new scope sees the current value. A
                // missing "Environment" key yields null.
                var env = builder.Configuration.GetSection("Environment").Get<string>();
                model.Environment = env;
            });
            // A Configure call with a lambda has no link to any section. Without this token
            // source, the options monitor would never learn that "Environment" changed and would
            // keep serving its cached value.
            builder.Services.AddSingleton<IOptionsChangeTokenSource<Gallerel.Libraries.Agent.Settings.EnvironmentSettingsModel>>(new ConfigurationChangeTokenSource<Gallerel.Libraries.Agent.Settings.EnvironmentSettingsModel>(builder.Configuration.GetSection("Environment")));

            builder.Services.Configure<Gallerel.Libraries.Agent.Settings.VersionSettingsModel>(model =>
            {
                var version = builder.Configuration.GetSection("Version").Get<string>();
                model.Version = version;
            });
            // The same pairing as for "Environment" applies here: a lambda reading "Version" plus
            // a token source that ties cache invalidation to that key.
            builder.Services.AddSingleton<IOptionsChangeTokenSource<Gallerel.Libraries.Agent.Settings.VersionSettingsModel>>(new ConfigurationChangeTokenSource<Gallerel.Libraries.Agent.Settings.VersionSettingsModel>(builder.Configuration.GetSection("Version")));

            // Sections with nested keys bind directly, and that overload brings its own change
            // tracking, unlike the scalar root keys handled with lambdas above.
            builder.Services.Configure<Gallerel.Agent.FileFolder.Settings.AiDiagnosticsSettingsModel>(builder.Configuration.GetSection("AiDiagnostics"));

            builder.Services.Configure<Gallerel.Libraries.Agent.Settings.SerilogSettingsModel>(builder.Configuration.GetSection("Serilog"));

            builder.Services.Configure<Gallerel.Agent.FileFolder.Settings.UseLazyLoadingSettingsModel>(model =>
            {
                // Get<bool> returns false when "UseLazyLoading" is missing, and the binder throws
                // if the stored text is not a valid boolean.
                var useLazy = builder.Configuration.GetSection("UseLazyLoading").Get<bool>();
                model.UseLazyLoading = useLazy;
            });
            builder.Services.AddSingleton<IOptionsChangeTokenSource<Gallerel.Agent.FileFolder.Settings.UseLazyLoadingSettingsModel>>(new ConfigurationChangeTokenSource<Gallerel.Agent.FileFolder.Settings.UseLazyLoadingSettingsModel>(builder.Configuration.GetSection("UseLazyLoading")));

            builder.Services.Configure<Gallerel.Agent.FileFolder.Settings.ConnectionStringsSettingsModel>(model =>
            {
                // Each child key of "ConnectionStrings" becomes one dictionary entry; for example,
                // ConnectionStrings:Main gives the key "Main". With no child keys at all, the
                // result is null.
                var connStrings = builder.Configuration.GetSection("ConnectionStrings").Get<Dictionary<string, string>>();
                model.ConnectionStrings = connStrings;
            });
            builder.Services.AddSingleton<IOptionsChangeTokenSource<Gallerel.Agent.FileFolder.Settings.ConnectionStringsSettingsModel>>(new ConfigurationChangeTokenSource<Gallerel.Agent.FileFolder.Settings.ConnectionStringsSettingsModel>(builder.Configuration.GetSection("ConnectionStrings")));

            // The "Settings" and "Relay" sections bind straight onto their models. A missing
            // section leaves each model with its default property values.
            builder.Services.Configure<Gallerel.Agent.FileFolder.Settings.AgentSettingsModel>(builder.Configuration.GetSection("Settings"));
            builder.Services.Configure<Gallerel.Libraries.Agent.Settings.RelaySettings>(builder.Configuration.GetSection("Relay"));
            
            builder.Services.Configure<Gallerel.Libraries.Agent.Settings.AllowedHostsSettingsModel>(model =>
            {
                // AllowedHosts is kept as one raw string, and no splitting into separate hosts
                // happens here.
                var allowedHosts = builder.Configuration.GetSection("AllowedHosts").Get<string>();
                model.AllowedHosts = allowedHosts;
            });
            builder.Services.AddSingleton<IOptionsChangeTokenSource<Gallerel.Libraries.Agent.Settings.AllowedHostsSettingsModel>>(new ConfigurationChangeTokenSource<Gallerel.Libraries.Agent.Settings.AllowedHostsSettingsModel>(builder.Configuration.GetSection("AllowedHosts")));

            // Register SettingsRoot with values from IOptionsSnapshot<T>
            builder.Services.AddScoped<SettingsRoot>(sp => new SettingsRoot(
                sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.EnvironmentSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.VersionSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.SecretManagement.Configuration.SecretManagementModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<Gallerel.Agent.FileFolder.Settings.AiDiagnosticsSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.SerilogSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<Gallerel.Agent.FileFolder.Settings.UseLazyLoadingSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<Gallerel.Agent.FileFolder.Settings.ConnectionStringsSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<Gallerel.Agent.FileFolder.Settings.AgentSettingsModel>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.RelaySettings>>().Value,
                sp.GetRequiredService<IOptionsSnapshot<Gallerel.Libraries.Agent.Settings.AllowedHostsSettingsModel>>().Value
            ));

            // Register Secret Management services from the given configuration section
            builder.Services.AddSecretManagement(builder.Configuration.GetSection(settingsSection));
            
            // Register background services for certificate changes and automatic data rotation
            builder.Services.AddHostedService<AutomaticCertificateCreationBackgroundService>();
            // Hosted services start only after the container is built, so the scoped
            // IDataRotationService registered below is already in place when they run, even though
            // it comes later in this method.
            builder.Services.AddHostedService<AutomaticDataRotationBackgroundService>();
            
            // Register data rotation service
            builder.Services.AddScoped<IDataRotationService, SettingsDataRotationService>();
        }

        public static IConfigurationBuilder AddDecryption(this IConfigurationBuilder builder, IServiceProvider serviceProvider)
        {
            // Configuration providers are consulted in the order they were added, and the later
            // one wins for a shared key. Where this call sits among other sources therefore
            // decides which values the decryption source can override.
            builder.Add(new DecryptionConfigurationSource(serviceProvider));
            // Returning the same builder lets further source registrations chain after this one.
            return builder;
        }
    }
}
