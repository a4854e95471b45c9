using System.Security.Cryptography;
using System.Text.Json;

using Gallerel.Agent.WebServices.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.WebServices;

/// <summary>
/// Brings the settings file to the current schema at startup. A "2.0.0" file takes the web
/// services of the pre-2.0 Settings.json when that file exists, and becomes "2.0.1".
/// </summary>
public static class UpdateSettingsSchema
{
    private const string LegacySettingsFileName = "Settings.json";

    /// <summary>
    /// Decrypts a secret of a pre-2.0 settings file (DPAPI, current user, zero entropy). Null when
    /// it cannot be decrypted, as on any machine, user or platform other than the one that wrote it.
    /// </summary>
    public static string? DecryptOldString(this string encryptedString)
    {
        try
        {
            var unprotected = ProtectedData.Unprotect(Convert.FromBase64String(encryptedString), new byte[16], DataProtectionScope.CurrentUser);

            return System.Text.Encoding.UTF8.GetString(unprotected);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app)
    {
        var filePath = Path.Combine(app.Environment.ContentRootPath, SettingFileName.Value);
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"The settings file '{SettingFileName.Value}' does not exist at path: {filePath}");
        }

        var appSettingsJson = await File.ReadAllTextAsync(filePath);
        var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(appSettingsJson, SettingsJsonSerializerOptions.JsonSerializerOptions)
            ?? throw new InvalidOperationException($"Deserialization of settings file '{filePath}' returned null.");

        if (settingsRoot.Version != "2.0.0")
        {
            return;
        }

        var legacyPath = Path.Combine(app.Environment.ContentRootPath, LegacySettingsFileName);
        if (File.Exists(legacyPath))
        {
            var oldSettingsModel = JsonSerializer.Deserialize<SettingsModelVersion16>(await File.ReadAllTextAsync(legacyPath))
                ?? throw new InvalidOperationException("Deserialization of old settings returned null.");

            oldSettingsModel.ConvertToNewSchema(settingsRoot, Newtonsoft.Json.Linq.JObject.Parse(appSettingsJson));
        }

        // Without a legacy file (or with one of another version) there is nothing to import.
        settingsRoot.Version = "2.0.1";

        using (var scope = app.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>().SaveAsync(settingsRoot);
        }

        // The running app reads the saved values.
        (app.Configuration as IConfigurationRoot)?.Reload();
    }
}
