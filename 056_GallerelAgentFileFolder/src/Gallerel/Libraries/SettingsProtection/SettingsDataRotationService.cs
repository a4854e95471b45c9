/*
 * Decides whether the protected settings file needs re-protecting, and re-saves it when asked.
 * IsDataRotationNeededAsync reads the settings file from disk and compares each secret-bearing
 * value against the current encryption certificate's thumbprint. RotateDataAsync hands the
 * registered SettingsRoot to the protected-settings saver. Both methods resolve their dependencies
 * from a fresh scope on each call, so no state is shared between calls beyond the injected factory
 * and logger.
 */
using Microsoft.AspNetCore.Hosting;

using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;

using System.Text.Json;

namespace Gallerel.Libraries.SettingsProtection;

public class SettingsDataRotationService : IDataRotationService
{
    /// <summary>
    /// Services are pulled from a scope created per call rather than injected directly, and each
    /// scope is disposed when its method returns.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ILogger<SettingsDataRotationService> _logger;

    public SettingsDataRotationService(
        ILogger<SettingsDataRotationService> logger,
        IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
    }

    /// <summary>
    /// Returns true as soon as one non-blank secret lacks the current thumbprint, and false
    /// otherwise. Checks run in a fixed order (AI key, connection strings, folders, FTP, SSH, NFS),
    /// so only the first offending field is logged.
    /// </summary>
    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
        using var scope = _serviceScopeFactory.CreateScope();

        var certificateStore = scope.ServiceProvider.GetRequiredService<CertificateStoreProvider>().GetEncryptionCertificateStore();
        var encryptionCertificate = await certificateStore.GetEncryptionCertificateAsync();

        // Without a certificate there is nothing to compare against, so rotation is reported as
        // not needed.
        if (encryptionCertificate == null)
        {
            return false;
        }

        var certificateThumbprint = encryptionCertificate.Thumbprint;

        var webHostEnvironment = scope.ServiceProvider.GetRequiredService<IWebHostEnvironment>();
        // Reads the raw file text rather than bound configuration, so the check sees values
        // exactly as stored. A missing file or invalid JSON throws instead of returning false.
        var appSettingsFileContent = await File.ReadAllTextAsync(Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value));

        var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(appSettingsFileContent);

        // Deserialize yields null when the file content is the JSON literal null.
        if (settingsRoot == null)
        {
            return false;
        }

        // A value counts as current when its text contains the thumbprint. For example, with
        // thumbprint "AB12", a key of "plain-key" triggers rotation, while a key containing "AB12"
        // anywhere passes. Blank or missing values are skipped.
        if (!string.IsNullOrWhiteSpace(settingsRoot?.AiDiagnostics?.ApiKey) && settingsRoot?.AiDiagnostics?.ApiKey?.Contains(certificateThumbprint) == false)
        {
            _logger.LogDebug("Data rotation needed for settingsRoot?.AiDiagnostics?.ApiKey");
            return true;
        }

        // A missing section falls back to an empty collection, so absent sections simply
        // contribute nothing.
        foreach (var connectionString in settingsRoot?.ConnectionStrings ?? [])
        {
            if (!string.IsNullOrWhiteSpace(connectionString.Value) && !connectionString.Value.Contains(certificateThumbprint))
            {
                _logger.LogDebug("Data rotation needed for settingsRoot?.ConnectionStrings");
                return true;
            }
        }

        foreach (var folder in settingsRoot?.Settings?.Monitoring?.Folders ?? [])
        {
            if (!string.IsNullOrWhiteSpace(folder.Impersonation?.Password) && folder.Impersonation?.Password?.Contains(certificateThumbprint) == false)
            {
                _logger.LogDebug("Data rotation needed for folders.Impersonation?.Password");
                return true;
            }

            if (!string.IsNullOrWhiteSpace(folder.NetworkCredential?.Password) && folder.NetworkCredential?.Password?.Contains(certificateThumbprint) == false)
            {
                _logger.LogDebug("Data rotation needed for folders.NetworkCredential?.Password");
                return true;
            }
        }

        foreach (var ftpLocation in settingsRoot?.Settings?.Monitoring?.FtpLocations ?? [])
        {
            // The same blank-skip and thumbprint test is applied to each FTP password.
            if (!string.IsNullOrWhiteSpace(ftpLocation.Password))
            {
                if (ftpLocation.Password?.Contains(certificateThumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for ftpLocations.Password");
                    return true;
                }
            }
        }

        // For SSH, four fields are each tested independently: password, passphrase, private key
        // and proxy password.
        foreach (var sshLocation in settingsRoot?.Settings?.Monitoring?.SshLocations ?? [])
        {
            if (!string.IsNullOrWhiteSpace(sshLocation.Password))
            {
                if (sshLocation.Password?.Contains(certificateThumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for sshLocations.Password");
                    return true;
                }
            }

            if (!string.IsNullOrWhiteSpace(sshLocation.PassPhrase))
            {
                if (sshLocation.PassPhrase?.Contains(certificateThumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for sshLocations.PassPhrase");
                    return true;
                }
            }

            if (!string.IsNullOrWhiteSpace(sshLocation.PrivateKey))
            {
                if (sshLocation.PrivateKey?.Contains(certificateThumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for sshLocations.PrivateKey");
                    return true;
                }
            }

            if (!string.IsNullOrWhiteSpace(sshLocation.ProxyPassword))
            {
                if (sshLocation.ProxyPassword?.Contains(certificateThumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for sshLocations.ProxyPassword");
                    return true;
                }
            }
        }

        foreach (var nfsLocation in settingsRoot?.Settings?.Monitoring?.NfsLocations ?? [])
        {
            if (!string.IsNullOrWhiteSpace(nfsLocation.Impersonation?.Password) && nfsLocation.Impersonation?.Password?.Contains(certificateThumbprint) == false)
            {
                _logger.LogDebug("Data rotation needed for nfsLocations.Impersonation?.Password");
                return true;
            }
        }

        // Reached only when every non-blank secret in every section already contains the
        // thumbprint.
        return false;
    }

    /// <summary>
    /// Saves the SettingsRoot resolved from the container, not the copy read from disk, so what
    /// gets written comes from whatever that registration holds.
    /// </summary>
    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var saveProtectedSettings = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
        var settings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        await saveProtectedSettings.SaveAsync(settings);
    }
}
