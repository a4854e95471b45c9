/*
 * Registers settings protection for a web application, choosing between an API-backed save service
 * with a default certificate store and a file-backed save service with a protecting background
 * service and a data rotation service. In both cases it binds the authentication, connection
 * string, MSMQ, services, logging and allowed-hosts sections to options models. It then registers
 * a scoped SettingsRoot built from their snapshots, and adds secret management and two background
 * services. AddDecryption separately adds a decryption source to a configuration builder.
 */
namespace Gallerel.Libraries.SettingsProtection
{
  using System;
  using System.Collections.Generic;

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
  using Gallerel.WebAPICore.SettingModels;

  /// <summary>
  /// SettingsProtectionExtensions.
  /// </summary>
  public static class SettingsProtectionExtensions
  {
    public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
    {
      if (SaveProtectedSettingsToApiService.IsConfigured(builder.Configuration))
      {
        builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToApiService>();
        var configuration = builder.Configuration;

        var defaultCertificateStoreKey = $"{settingsSection}:DefaultCertificateStoreId";
        // PostConfigure runs after every Configure action for SecretManagementModel, so this
        // default applies only when the configuration key is blank; a non-blank
        // DefaultCertificateStoreId is left alone here. The key is read each time the options are
        // built, so a reloaded value is picked up.
        builder.Services.PostConfigure<SecretManagementModel>(model =>
        {
          if (string.IsNullOrWhiteSpace(configuration[defaultCertificateStoreKey]))
          {
            model.DefaultCertificateStoreId = "ApiCertificateStore";
          }
        });
      }
      else
      {
        builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();
        builder.Services.AddHostedService<ProtectSettingsBackgroundService>();
        builder.Services.AddScoped<IDataRotationService, SettingsDataRotationService>();
      }

      builder.Services.Configure<AuthenticationSettingsModel>(builder.Configuration.GetSection("Authentication"));

      builder.Services.Configure<ConnectionStringsSettingsModel>(model =>
      {
        // Get returns null when the section is absent, so ConnectionStrings may be null rather
        // than an empty dictionary.
        var connectionStrings = builder.Configuration.GetSection("ConnectionStrings").Get<Dictionary<string, string>>();
        model.ConnectionStrings = connectionStrings;
      });
      // Configure with a delegate, unlike Configure with a configuration section, registers no
      // change token source. Without this registration, IOptionsSnapshot and IOptionsMonitor would
      // not be rebuilt when the ConnectionStrings section reloads; the same holds for the three
      // similar registrations below.
      builder.Services.AddSingleton<IOptionsChangeTokenSource<ConnectionStringsSettingsModel>>(new ConfigurationChangeTokenSource<ConnectionStringsSettingsModel>(builder.Configuration.GetSection("ConnectionStrings")));

      builder.Services.Configure<MsmqTransactionalSettingsModel>(model =>
      {
        // A missing MsmqTransactional value binds to the default, false.
        var explicitCommitTransaction = builder.Configuration.GetSection("MsmqTransactional").Get<bool>();
        model.MsmqTransactional = explicitCommitTransaction;
      });
      builder.Services.AddSingleton<IOptionsChangeTokenSource<MsmqTransactionalSettingsModel>>(new ConfigurationChangeTokenSource<MsmqTransactionalSettingsModel>(builder.Configuration.GetSection("MsmqTransactional")));

      builder.Services.Configure<ServicesSettingsModel>(model =>
      {
        var myservices = builder.Configuration.GetSection("Services").Get<Dictionary<string, EndPoint>>();
        model.Services = myservices;
      });

      builder.Services.AddSingleton<IOptionsChangeTokenSource<ServicesSettingsModel>>(new ConfigurationChangeTokenSource<ServicesSettingsModel>(builder.Configuration.GetSection("Services")));

      builder.Services.Configure<LoggingSettingsModel>(builder.Configuration.GetSection("Logging"));

      builder.Services.Configure<AllowedHostsSettingsModel>(model =>
      {
        var allowedHosts = builder.Configuration.GetSection("AllowedHosts").Get<string>();
        model.AllowedHosts = allowedHosts;
      });

      builder.Services.AddSingleton<IOptionsChangeTokenSource<AllowedHostsSettingsModel>>(new ConfigurationChangeTokenSource<AllowedHostsSettingsModel>(builder.Configuration.GetSection("AllowedHosts")));

      // This is scoped and built from IOptionsSnapshot, so each scope (in ASP.NET Core, each
      // request) sees one consistent set of values taken when it first resolves SettingsRoot,
      // including reloads since earlier scopes.
      builder.Services.AddScoped(sp => new SettingsRoot(sp.GetRequiredService<IOptionsSnapshot<SecretManagementModel>>().Value, sp.GetRequiredService<IOptionsSnapshot<AuthenticationSettingsModel>>().Value,
        sp.GetRequiredService<IOptionsSnapshot<ConnectionStringsSettingsModel>>().Value, sp.GetRequiredService<IOptionsSnapshot<MsmqTransactionalSettingsModel>>().Value, sp.GetRequiredService<IOptionsSnapshot<ServicesSettingsModel>>().Value, sp.GetRequiredService<IOptionsSnapshot<LoggingSettingsModel>>().Value, sp.GetRequiredService<IOptionsSnapshot<AllowedHostsSettingsModel>>().Value));

      builder.Services.AddSecretManagement(builder.Configuration.GetSection(settingsSection));

      builder.Services.AddHostedService<AutomaticCertificateCreationBackgroundService>();
      builder.Services.AddHostedService<AutomaticDataRotationBackgroundService>();
    }

    /// <summary>
    /// Adds the configuration decryption source to the builder.
    /// </summary>
    /// <param name="builder"></param>
    /// <param name="serviceProvider"></param>
    /// <returns></returns>
    public static IConfigurationBuilder AddDecryption(
      this IConfigurationBuilder builder,
      IServiceProvider serviceProvider)
    {
      // Configuration sources added later override earlier ones for the same key, so the position
      // of this call among other sources decides which values win; the builder is returned for
      // chaining.
      builder.Add(new DecryptionConfigurationSource(serviceProvider));

      return builder;
    }
  }
}
