using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.SecretManagement.BackgroundServices;
using Gallerel.Libraries.SecretManagement.Extensions;

namespace Gallerel.Libraries.SettingsProtection;

public static class SettingsProtectionExtensions
{
  /// <summary>
  /// Protects appsettings.json on file, binds the connection strings the managers read and
  /// registers secret management (certificate creation and data rotation) from settingsSection.
  /// </summary>
  public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
  {
    var configuration = builder.Configuration;

    builder.Services.AddScoped<ISaveProtectedSettingsService, SaveProtectedSettingsToFileService>();
    builder.Services.AddHostedService<ProtectSettingsBackgroundService>();

    // Read per options instance, so after AddDecryption a PROTECTED_ value arrives decrypted.
    builder.Services.Configure<ConnectionStringsSettingsModel>(model =>
      model.ConnectionStrings = configuration.GetSection("ConnectionStrings").Get<Dictionary<string, string>>());

    builder.Services.AddSecretManagement(configuration.GetSection(settingsSection));
    builder.Services.AddHostedService<AutomaticCertificateCreationBackgroundService>();
    builder.Services.AddHostedService<AutomaticDataRotationBackgroundService>();
  }

  /// <summary>
  /// Adds the decryption source last, so its decrypted values win over the raw ones.
  /// </summary>
  public static IConfigurationBuilder AddDecryption(this IConfigurationBuilder builder, IServiceProvider serviceProvider)
  {
    builder.Add(new DecryptionConfigurationSource(serviceProvider));

    return builder;
  }
}
