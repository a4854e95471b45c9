/*
 * Decides whether stored secrets in the settings file need re-protecting, and re-saves the
 * settings when asked. The check finds the current encryption certificate and reads the settings
 * JSON from the content root. It then reports rotation as needed as soon as one non-blank secret
 * value lacks the certificate thumbprint in its text. The rotation step hands the container's
 * SettingsRoot to the protected-settings save service.
 */
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;
using System.Text.Json;

namespace Gallerel.Libraries.SettingsProtection;

public class SettingsDataRotationService : IDataRotationService
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ILogger <SettingsDataRotationService> _logger;
    public SettingsDataRotationService(ILogger <SettingsDataRotationService> logger, IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
    }

    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
        // A new scope per call lets scoped services be resolved here and disposed when the method
        // ends.
        using var scope = _serviceScopeFactory.CreateScope();

        // Check if the encryption certificate exists
        var certificateProvider = scope.ServiceProvider.GetRequiredService<CertificateStoreProvider>();
        var encryptionCertificateStore = certificateProvider.GetEncryptionCertificateStore();

        var encryptionCertificate = await encryptionCertificateStore.GetEncryptionCertificateAsync();
        // Without a certificate there is no thumbprint to compare against, so no rotation is
        // reported.
        if (encryptionCertificate == null)
            return false;

        var thumbprint = encryptionCertificate.Thumbprint;

        // Check if we have data needed to rotate
        var webHostEnvironment = scope.ServiceProvider.GetRequiredService<IWebHostEnvironment>();
        var settingsPath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
        // Reads the file as persisted on disk, not the SettingsRoot registered in the container.
        var settingsFileContents = await File.ReadAllTextAsync(settingsPath);

        var settingsRoot = JsonSerializer.Deserialize <SettingsRoot>(settingsFileContents);

        if (settingsRoot == null)
            return false;

        // Blank keys are skipped; with thumbprint "AB12", a key "xyz" yields true, while
        // "AB12:xyz" passes.
        if (!string.IsNullOrWhiteSpace(settingsRoot?.AiDiagnostics?.ApiKey))
            if (settingsRoot.AiDiagnostics?.ApiKey?.Contains(thumbprint) == false)
            {
                _logger.LogDebug("Data rotation needed for settingsRoot?.AiDiagnostics?.ApiKey");

                return true;
            }

        // Each connection string value is checked the same way, and the first mismatch ends the
        // check.
        foreach (var connectionSetting in settingsRoot?.ConnectionStrings ?? [])
            if (!string.IsNullOrWhiteSpace(connectionSetting.Value) && !connectionSetting.Value.Contains(thumbprint))
            {
                _logger.LogDebug("Data rotation needed for settingsRoot?.ConnectionStrings");

                return true;
            }

        foreach (var account in settingsRoot?.Settings?.Monitoring?.Accounts ?? [])
        {
            if (!string.IsNullOrWhiteSpace(account.PasswordToken))
                if (account.PasswordToken?.Contains(thumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for accounts.PasswordToken");

                    return true;
                }
        }


        // Reached only when every non-blank value checked contains the thumbprint.
        return false;
    }

    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var saveProtectedSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

        // The container's SettingsRoot, not the file parsed in the check, is what gets saved.
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        await saveProtectedSettingsService.SaveAsync(settingsRoot);
    }
}
