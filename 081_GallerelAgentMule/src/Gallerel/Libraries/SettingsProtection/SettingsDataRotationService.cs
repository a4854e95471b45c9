/*
 * Lets the rotation service ask whether the settings file on disk still holds secrets that are not
 * tied to the current encryption certificate, and if so rewrite it. The check reads the file
 * itself. The rotation saves the scoped SettingsRoot that is built from configuration.
 */
using System.Text.Json;

using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Re-encrypts the settings file's secrets when one of them is not encrypted with the current
/// encryption certificate.
/// </summary>
public class SettingsDataRotationService(IServiceScopeFactory serviceScopeFactory, IWebHostEnvironment webHostEnvironment) : IDataRotationService
{
    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
        using var scope = serviceScopeFactory.CreateScope();
        var certificate = await scope.ServiceProvider.GetRequiredService<CertificateStoreProvider>().GetEncryptionCertificateStore().GetEncryptionCertificateAsync();
        // Without an encryption certificate there is nothing to rotate to, so no rotation is
        // reported.
        if (certificate is null)
        {
            return false;
        }

        var json = await File.ReadAllTextAsync(Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value), cancellationToken);
        var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(json, SettingsJsonSerializerOptions.JsonSerializerOptions);
        if (settingsRoot is null)
        {
            return false;
        }

        // Only the AI diagnostics API key, every connection string and each Mules4 entry's
        // password and proxy password are checked. A missing AiDiagnostics, ConnectionStrings,
        // Settings or Monitoring section adds nothing.
        IEnumerable<string> secrets = [settingsRoot.AiDiagnostics?.ApiKey, .. (IEnumerable<string>)settingsRoot.ConnectionStrings?.Values ?? [], .. settingsRoot.Settings?.Monitoring?.Mules4.SelectMany(m => new[] { m.Password, m.ProxyPassword }) ?? []];
        // A secret is stale when its text does not contain the thumbprint, as with plain text or a
        // value from an earlier certificate; null or blank values are ignored.
        return secrets.Any(s => !string.IsNullOrWhiteSpace(s) && !s.Contains(certificate.Thumbprint));
    }

    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
        // The current settings are read decrypted, so saving them encrypts with the current certificate.
        using var scope = serviceScopeFactory.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>().SaveAsync(scope.ServiceProvider.GetRequiredService<SettingsRoot>());
    }
}
