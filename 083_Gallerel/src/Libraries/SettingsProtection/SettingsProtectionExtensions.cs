/*
 * AddSettingsProtection registers the scoped save service and the periodic protection background
 * service. It binds each top-level configuration section to an options model and exposes a scoped
 * SettingsRoot assembled from options snapshots. It also registers secret management, its
 * certificate and rotation background services, and the settings rotation service. AddDecryption
 * adds a DecryptionConfigurationSource, built with a service provider, to a configuration builder.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.BackgroundServices;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Extensions;

namespace Gallerel.Libraries.SettingsProtection
{
    public static class SettingsProtectionExtensions
    {
        /// <summary>
        /// settingsSection is used only to pick the configuration section passed to
        /// AddSecretManagement; the other section names below are fixed.
        /// </summary>
        public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
        {
            builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();
            builder.Services.AddHostedService<ProtectSettingsBackgroundService>();

            // Configure EnvironmentSettingsModel
            builder.Services.Configure<EnvironmentSettingsModel>(model =>
                          {
                              // Environment is a single string value with no children, so it is
                              // read with Get<string>. Binding the section directly would look
                              // only for child keys matching the model's properties.
                              var parsedValue = builder.Configuration.GetSection("Environment").Get<string>();
                              model.Environment = parsedValue;
                          });
            // The lambda overload of Configure does not watch the configuration itself. This token
            // source makes options snapshots and monitors recompute the value when the Environment
            // section reloads.
            builder.Services.AddSingleton<IOptionsChangeTokenSource<EnvironmentSettingsModel>>(new ConfigurationChangeTokenSource<EnvironmentSettingsModel>(builder.Configuration.GetSection("Environment")));

            // Configure VersionSettingsModel
            builder.Services.Configure<VersionSettingsModel>(model =>
            {
                var parsedValue = builder.Configuration.GetSection("Version").Get<string>();
                model.Version = parsedValue;
            });
            // Same reload wiring as Environment, for the Version value.
            builder.Services.AddSingleton<IOptionsChangeTokenSource<VersionSettingsModel>>(new ConfigurationChangeTokenSource<VersionSettingsModel>(builder.Configuration.GetSection("Version")));

            // Bind AiDiagnosticsSettingsModel and SerilogSettingsModel directly
            builder.Services.Configure<AiDiagnosticsSettingsModel>(builder.Configuration.GetSection("AiDiagnostics"));
            // Object-shaped sections use the Configure overload that takes a section. That
            // overload binds properties from child keys and registers its own change token source.
            builder.Services.Configure<SerilogSettingsModel>(builder.Configuration.GetSection("Serilog"));

            // Configure ConnectionStringsSettingsModel
            builder.Services.Configure<ConnectionStringsSettingsModel>(model =>
            {
                // Each child key of ConnectionStrings becomes a dictionary entry with its string
                // value. Get returns null when the section does not exist, so the model then holds
                // null.
                var parsedValue = builder.Configuration.GetSection("ConnectionStrings").Get<Dictionary<string, string>>();
                model.ConnectionStrings = parsedValue;
            });
            builder.Services.AddSingleton<IOptionsChangeTokenSource<ConnectionStringsSettingsModel>>(new ConfigurationChangeTokenSource<ConnectionStringsSettingsModel>(builder.Configuration.GetSection("ConnectionStrings")));

            // Bind AgentSettingsModel and RelaySettings directly
            builder.Services.Configure<AgentSettingsModel>(builder.Configuration.GetSection("Settings"));
            // Settings and Relay are object sections and bind directly, like AiDiagnostics and
            // Serilog.
            builder.Services.Configure<RelaySettings>(builder.Configuration.GetSection("Relay"));

            // Configure AllowedHostsSettingsModel
            builder.Services.Configure<AllowedHostsSettingsModel>(model =>
            {
                // AllowedHosts is read as one string, in the same way as Environment and Version.
                var parsedValue = builder.Configuration.GetSection("AllowedHosts").Get<string>();
                model.AllowedHosts = parsedValue;
            });
            builder.Services.AddSingleton<IOptionsChangeTokenSource<AllowedHostsSettingsModel>>(new ConfigurationChangeTokenSource<AllowedHostsSettingsModel>(builder.Configuration.GetSection("AllowedHosts")));


            // Setup Settings classes
            builder.Services.AddScoped(sp =>
            {
                // IOptionsSnapshot values are computed once per scope. Each scope's SettingsRoot
                // therefore reflects configuration as it was when that scope first resolved them.
                // The arguments follow the constructor's parameter order.
                return new SettingsRoot(
                    sp.GetRequiredService<IOptionsSnapshot<EnvironmentSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<VersionSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<SecretManagementModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<AiDiagnosticsSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<SerilogSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<AgentSettingsModel>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<RelaySettings>>().Value,
                    sp.GetRequiredService<IOptionsSnapshot<AllowedHostsSettingsModel>>().Value
                );
            });

            // Add Secret Management
            builder.Services.AddSecretManagement(builder.Configuration.GetSection(settingsSection));
            // These two background services are added only alongside secret management.
            builder.Services.AddHostedService<AutomaticCertificateCreationBackgroundService>();
            builder.Services.AddHostedService<AutomaticDataRotationBackgroundService>();
            // SettingsDataRotationService is registered as scoped, so each resolving scope gets
            // its own instance.
            builder.Services.AddScoped<IDataRotationService, SettingsDataRotationService>();
        }

        /// <summary>
        /// Extension method to add the decryption configuration source to the configuration builder.
        /// </summary>
        /// <param name="builder">The configuration builder to add the decryption configuration source to.</param>
        /// <param name="serviceProvider">The service provider to use for decryption.</param>
        /// <returns>The configuration builder.</returns>
        public static IConfigurationBuilder AddDecryption(this IConfigurationBuilder builder, IServiceProvider serviceProvider)
        {
            // Configuration sources added later override keys from earlier ones. Where this call
            // sits among the builder's other sources therefore decides whether decrypted values
            // win.
            builder.Add(new DecryptionConfigurationSource(serviceProvider));
            return builder;
        }
    }
}
