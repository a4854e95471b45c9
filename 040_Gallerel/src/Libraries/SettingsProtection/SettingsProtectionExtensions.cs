using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.SecretManagement.Extensions;

namespace Gallerel.Libraries.SettingsProtection;

public static class SettingsProtectionExtensions
{
    /// <summary>
    /// Binds the sections the Log API reads through options (ConnectionStrings for the managers,
    /// Services for the authentication mode) and registers secret management from settingsSection.
    /// </summary>
    public static void AddSettingsProtection(this WebApplicationBuilder builder, string settingsSection = "SecretManagement")
    {
        var configuration = builder.Configuration;

        // Read per options instance, so after AddDecryption a PROTECTED_ value arrives decrypted.
        builder.Services.Configure<ConnectionStringsSettingsModel>(model =>
            model.ConnectionStrings = configuration.GetSection("ConnectionStrings").Get<Dictionary<string, string>>());

        builder.Services.Configure<ServicesSettingsModel>(model =>
            model.Services = configuration.GetSection("Services").Get<Dictionary<string, EndPoint>>());

        builder.Services.AddSecretManagement(configuration.GetSection(settingsSection));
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
