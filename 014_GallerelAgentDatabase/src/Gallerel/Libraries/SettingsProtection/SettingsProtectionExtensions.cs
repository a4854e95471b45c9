/*
 * Wires settings protection into the web application. It binds each top-level configuration
 * section to its options model and exposes them together as a scoped SettingsRoot. It also
 * registers secret management and adds the background services that protect settings, create
 * certificates and rotate protected data. AddDecryption adds to a configuration builder a source
 * that receives the service provider.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.BackgroundServices;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Extensions;


namespace Gallerel.Libraries.SettingsProtection
{
  public static class SettingsProtectionExtensions
  {
    public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
    {
      builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();
      builder.Services.AddHostedService<ProtectSettingsBackgroundService>();

      // Environment, Version and AllowedHosts hold single string values, so they are read with
      // Get<string>() inside a delegate. A delegate registration carries no change tracking, so a
      // ConfigurationChangeTokenSource for the same section is added to let snapshots and monitors
      // see reloads.
      builder.Services.Configure<EnvironmentSettingsModel>(model =>
      {
        var settings = builder.Configuration.GetSection("Environment").Get<string>();
        model.Environment = settings;
      });
      builder.Services.AddSingleton<IOptionsChangeTokenSource<EnvironmentSettingsModel>>(new ConfigurationChangeTokenSource<EnvironmentSettingsModel>(builder.Configuration.GetSection("Environment")));

      builder.Services.Configure<VersionSettingsModel>(model =>
      {
        var settings = builder.Configuration.GetSection("Version").Get<string>();
        model.Version = settings;
      });
      builder.Services.AddSingleton<IOptionsChangeTokenSource<VersionSettingsModel>>(new ConfigurationChangeTokenSource<VersionSettingsModel>(builder.Configuration.GetSection("Version")));

      // Object sections are bound straight from IConfiguration, which registers change tracking
      // itself, so no separate token source is added.
      builder.Services.Configure<AiDiagnosticsSettingsModel>(builder.Configuration.GetSection("AiDiagnostics"));

      builder.Services.Configure<SerilogSettingsModel>(builder.Configuration.GetSection("Serilog"));

      // ConnectionStrings is bound as a name-to-string dictionary through a delegate, so it needs
      // the explicit change token source below.
      builder.Services.Configure<Gallerel.Agent.Database.Settings.ConnectionStringsSettingsModel>(model =>
      {
        var settings = builder.Configuration.GetSection("ConnectionStrings").Get<Dictionary<string, string>>();
        model.ConnectionStrings = settings;
      });
      builder.Services.AddSingleton<IOptionsChangeTokenSource<Gallerel.Agent.Database.Settings.ConnectionStringsSettingsModel>>(new ConfigurationChangeTokenSource<Gallerel.Agent.Database.Settings.ConnectionStringsSettingsModel>(builder.Configuration.GetSection("ConnectionStrings")));

      builder.Services.Configure<Gallerel.Agent.Database.Settings.AgentSettingsModel>(builder.Configuration.GetSection("Settings"));

      builder.Services.Configure<RelaySettings>(builder.Configuration.GetSection("Relay"));

      builder.Services.Configure<AllowedHostsSettingsModel>(model =>
      {
        var settings = builder.Configuration.GetSection("AllowedHosts").Get<string>();
        model.AllowedHosts = settings;
      });
      builder.Services.AddSingleton<IOptionsChangeTokenSource<AllowedHostsSettingsModel>>(new ConfigurationChangeTokenSource<AllowedHostsSettingsModel>(builder.Configuration.GetSection("AllowedHosts")));

      // To be able to inject the whole settings root
      builder.Services.AddScoped<SettingsRoot>(sp =>
      {
        // IOptionsSnapshot values are computed once per scope, so each SettingsRoot reflects
        // configuration as of its scope. Arguments are positional and must follow the SettingsRoot
        // constructor order.
        return new(
            sp.GetRequiredService<IOptionsSnapshot<EnvironmentSettingsModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<VersionSettingsModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<SecretManagementModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<AiDiagnosticsSettingsModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<SerilogSettingsModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<Gallerel.Agent.Database.Settings.ConnectionStringsSettingsModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<Gallerel.Agent.Database.Settings.AgentSettingsModel>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<RelaySettings>>().Value,
            sp.GetRequiredService<IOptionsSnapshot<AllowedHostsSettingsModel>>().Value
          );
      });
      // settingsSection names the section handed to secret management, SecretManagement by
      // default.
      builder.Services.AddSecretManagement(builder.Configuration.GetSection(settingsSection));

      // Configure DataProtection API background tasks
      builder.Services.AddHostedService<AutomaticCertificateCreationBackgroundService>();
      // The host starts hosted services in registration order, so certificate creation is started
      // before data rotation.
      builder.Services.AddHostedService<AutomaticDataRotationBackgroundService>();
      // Resolved from a scope. The implementation also opens a fresh scope for each check and
      // rotation.
      builder.Services.AddScoped<IDataRotationService, SettingsDataRotationService>();
    }

    /// <summary>
    /// The service provider is passed into the source, so it must already be built. The same
    /// builder is returned for chaining.
    /// </summary>
    public static IConfigurationBuilder AddDecryption(this IConfigurationBuilder builder, IServiceProvider serviceProvider)
    {
      builder.Add(new DecryptionConfigurationSource(serviceProvider));
      return builder;
    }
  }
}
