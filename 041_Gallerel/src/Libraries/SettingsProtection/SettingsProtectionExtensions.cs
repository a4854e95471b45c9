/*
 * Wires protected settings into a web application. AddSettingsProtection reads the configuration
 * to pick where protected settings are saved, API or file. It binds each configuration section to
 * its options model and registers a scoped SettingsRoot built from options snapshots, so every
 * scope reads the current values. It then adds secret management from the given section, plus
 * hosted services for certificate creation and data rotation. AddDecryption appends a
 * DecryptionConfigurationSource, built over an existing service provider, to a configuration
 * builder.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.BackgroundServices;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Extensions;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.Service.LoggingServiceCore.SettingModels;

using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.SettingsProtection
{
    public static class SettingsProtectionExtensions
    {
        #region Public Methods

        /// <summary>
        /// settingsSection names the configuration section passed to AddSecretManagement and
        /// prefixes the DefaultCertificateStoreId key checked below; it defaults to
        /// SecretManagement.
        /// </summary>
        public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
        {
            // Add settings protection services.
            if (SaveProtectedSettingsToApiService.IsConfigured(builder.Configuration))
            {
                builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToApiService>();

                // Ensure that DefaultCertificateStoreId is set to ApiCertificateStore for API settings storage.
                var defaultCertificateStoreKey = settingsSection + ":DefaultCertificateStoreId";

                // PostConfigure runs after every Configure for SecretManagementModel, so this
                // default is applied last. It only fills in the store id when the raw
                // configuration key is missing, empty or whitespace, and leaves an explicit value
                // as it is.
                builder.Services.PostConfigure<SecretManagementModel>(model =>
                {
                    if (string.IsNullOrWhiteSpace(builder.Configuration[defaultCertificateStoreKey]))
                    {
                        model.DefaultCertificateStoreId = "ApiCertificateStore";
                    }
                });
            }
            else
            {
                // File mode also registers the protect-settings background service and the
                // settings data rotation service; API mode registers neither.
                builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();
                builder.Services.AddHostedService<ProtectSettingsBackgroundService>();
                builder.Services.AddScoped<IDataRotationService, SettingsDataRotationService>();
            }

            // Existing configuration binding for all settings models...
            builder.Services.Configure<LoggingServiceSettingsModel>(builder.Configuration.GetSection("LoggingServiceSettings"));
            builder.Services.Configure<AuthenticationSettingsModel>(builder.Configuration.GetSection("Authentication"));

            // Binding through a lambda reads the section as a flat name-to-string dictionary; Get
            // returns null when the section is absent, which leaves ConnectionStrings null.
            builder.Services.Configure<ConnectionStringsSettingsModel>(model =>
            {
                var connectionStrings = builder.Configuration.GetSection("ConnectionStrings").Get<Dictionary<string, string>>();
                model.ConnectionStrings = connectionStrings;
            });

            // A lambda Configure has no link to the configuration. This change token source is
            // what lets snapshots and monitors of the model rebuild when the ConnectionStrings
            // section reloads.
            builder.Services.AddSingleton<IOptionsChangeTokenSource<ConnectionStringsSettingsModel>>(
                new ConfigurationChangeTokenSource<ConnectionStringsSettingsModel>(
                    builder.Configuration.GetSection("ConnectionStrings")));

            builder.Services.Configure<ServicesSettingsModel>(model =>
            {
                var services = builder.Configuration.GetSection("Services").Get<Dictionary<string, Gallerel.Libraries.AspNetCore.SettingsModels.EndPoint>>();
                model.Services = services;
            });

            // Same reload hookup as for connection strings, here for the Services section.
            builder.Services.AddSingleton<IOptionsChangeTokenSource<ServicesSettingsModel>>(
                new ConfigurationChangeTokenSource<ServicesSettingsModel>(
                    builder.Configuration.GetSection("Services")));

            builder.Services.Configure<LoggingSettingsModel>(builder.Configuration.GetSection("Logging"));

            builder.Services.Configure<AllowedHostsSettingsModel>(model =>
            {
                // AllowedHosts is read as a single scalar string, not as a child section.
                var allowedHosts = builder.Configuration.GetSection("AllowedHosts").Get<string>();
                model.AllowedHosts = allowedHosts;
            });

            builder.Services.AddSingleton<IOptionsChangeTokenSource<AllowedHostsSettingsModel>>(
                new ConfigurationChangeTokenSource<AllowedHostsSettingsModel>(
                    builder.Configuration.GetSection("AllowedHosts")));

            // Add complete settings root.
            builder.Services.AddScoped(sp =>
                new SettingsRoot(
                    sp.GetRequiredService<IOptionsSnapshot<LoggingServiceSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<SecretManagementModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<AuthenticationSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<ServicesSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<LoggingSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<AllowedHostsSettingsModel>>().Value));

            // Add certificate services.
            builder.Services.AddSecretManagement(builder.Configuration.GetSection(settingsSection));
            builder.Services.AddHostedService<AutomaticCertificateCreationBackgroundService>();
            // Add automatic data rotation services.
            builder.Services.AddHostedService<AutomaticDataRotationBackgroundService>();
        }

        /// <summary>
        /// Returns the same builder so calls can be chained; as with any configuration source, its
        /// place in the builder's source order decides which keys it overrides.
        /// </summary>
        public static IConfigurationBuilder AddDecryption(
            this IConfigurationBuilder builder,
            IServiceProvider serviceProvider)
        {
            builder.Add(new DecryptionConfigurationSource(serviceProvider));
            return builder;
        }

        #endregion Public Methods
    }
}
