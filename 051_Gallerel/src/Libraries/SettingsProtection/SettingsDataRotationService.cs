/*
 * Checks whether the settings file holds secrets that were not encrypted with the current
 * encryption certificate, and rewrites the settings when asked. A secret counts as current only if
 * its stored string contains the certificate thumbprint. Rotation takes the SettingsRoot from a
 * new DI scope and hands it to the registered ISaveProtectedSettingsService to save again.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.IBM.Settings;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;

namespace Gallerel.Libraries.SettingsProtection;

public class SettingsDataRotationService : IDataRotationService
{
    /// <summary>
    /// Each call opens its own scope, so scoped services such as SettingsRoot and the certificate
    /// store are resolved fresh every time.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ILogger<SettingsDataRotationService> _logger;

    public SettingsDataRotationService(ILogger<SettingsDataRotationService> logger, IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
    }

    /// <summary>
    /// Returns true at the first non-blank secret lacking the thumbprint, checked in this order:
    /// AiDiagnostics ApiKey, queue manager passwords, then for each log source its Password,
    /// ConfigurationDatabaseConnectionString and LogAPI ClientSecret.
    /// </summary>
    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
        using var scope = _serviceScopeFactory.CreateScope();

        ICertificateStore certificateStore = scope.ServiceProvider
            .GetRequiredService<CertificateStoreProvider>()
            .GetEncryptionCertificateStore();

        var encryptionCert = await certificateStore.GetEncryptionCertificateAsync();
        // With no encryption certificate there is no thumbprint to compare against, so no rotation
        // is reported.
        if (encryptionCert is null)
        {
            return false;
        }

        string encryptionCertThumbprint = encryptionCert.Thumbprint;

        var env = scope.ServiceProvider.GetRequiredService<IWebHostEnvironment>();
        // The file is read from disk rather than taken from the DI SettingsRoot, so the check sees
        // the stored encrypted strings; a missing file makes ReadAllTextAsync throw.
        var json = await File.ReadAllTextAsync(Path.Combine(env.ContentRootPath, SettingFileName.Value));

        var settingsRoot = System.Text.Json.JsonSerializer.Deserialize<SettingsRoot>(json);
        if (settingsRoot is null)
        {
            return false;
        }

        if (!string.IsNullOrWhiteSpace(settingsRoot?.AiDiagnostics?.ApiKey) && settingsRoot is not null)
        {
            if (settingsRoot?.AiDiagnostics?.ApiKey?.Contains(encryptionCertThumbprint) == false)
            {
                _logger.LogDebug("Data rotation needed for {OBJECT}", "settingsRoot?.AiDiagnostics?.ApiKey");
                return true;
            }   
        }

        // The `?? []` fallback turns a missing Settings, Monitoring or QueueManagers section into
        // an empty loop.
        foreach (var queueManager in settingsRoot?.Settings?.Monitoring?.QueueManagers ?? [])
        {
            if (!string.IsNullOrWhiteSpace(queueManager.Password))
            {
                if (queueManager.Password?.Contains(encryptionCertThumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for {OBJECT}", "queueManagers.Password");
                    return true;
                }   
            }
        }

        // Example: with thumbprint "AB12", a Password containing "AB12" passes, but a ClientSecret
        // of "secret" on the same log source returns true.
        foreach (var logSource in settingsRoot?.Settings?.Logging?.LogSources ?? [])
        {
            if (!string.IsNullOrWhiteSpace(logSource.Password))
            {
                if (logSource.Password?.Contains(encryptionCertThumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for {OBJECT}", "logSources.Password");
                    return true;
                }
            }
            if (!string.IsNullOrWhiteSpace(logSource.ConfigurationDatabaseConnectionString))
            {
                if (logSource.ConfigurationDatabaseConnectionString?.Contains(encryptionCertThumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for {OBJECT}", "logSources.ConfigurationDatabaseConnectionString");
                    return true;
                }   
            }

            if (!string.IsNullOrWhiteSpace(logSource.LogAPI?.ClientSecret))
            {
                if (logSource.LogAPI?.ClientSecret?.Contains(encryptionCertThumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for {OBJECT}", "logSources.LogAPI?.ClientSecret");
                    return true;
                }
            }
        }

        return false;
    }

    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
        using var scope = _serviceScopeFactory.CreateScope();

        var secretSettingsToFileService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

        // SaveAsync(SettingsRoot) splits the root into sections and calls Serialize, which runs
        // Protect on every section before the result is persisted.
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        // Save Decrypted
        await secretSettingsToFileService.SaveAsync(settingsRoot);
    }
}
