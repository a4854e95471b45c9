using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;
using System.Text.Json;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Reports whether secrets in appsettings.json still lack the current encryption certificate, and
/// saves the settings again so the save handler encrypts them.
/// </summary>
public class SettingsDataRotationService : IDataRotationService
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ILogger<SettingsDataRotationService> _logger;

    public SettingsDataRotationService(
        ILogger<SettingsDataRotationService> logger,
        IServiceScopeFactory serviceScopeFactory
        )
    {
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
    }

    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
        // Services are resolved from a scope created per call and disposed when the method
        // returns.
        using var scope = _serviceScopeFactory.CreateScope();
        var certificateProvider = scope.ServiceProvider.GetRequiredService<CertificateStoreProvider>();
        var store = certificateProvider.GetEncryptionCertificateStore();

        var certificate = await store.GetEncryptionCertificateAsync();
        // Without an encryption certificate nothing can be encrypted, so no rotation is reported.
        if (certificate == null)
        {
            return false;
        }

        var thumbprint = certificate.Thumbprint;
        var hostingEnvironment = scope.ServiceProvider.GetRequiredService<IWebHostEnvironment>();

        // Checks the file on disk under the content root, not the loaded configuration. A missing
        // file or malformed JSON throws here.
        var appSettingsPath = Path.Combine(hostingEnvironment.ContentRootPath, SettingFileName.Value);

        // Read the json data
        var json = await File.ReadAllTextAsync(appSettingsPath);


        // Load settings from json data
        var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(json);
        if (settingsRoot == null)
        {
            return false;
        }

        // An encrypted value is recognised by containing the current certificate's thumbprint. A
        // non-blank value without it is plaintext or was encrypted with another certificate. Blank
        // values are skipped.
        if (!string.IsNullOrWhiteSpace(settingsRoot?.AiDiagnostics?.ApiKey) && settingsRoot?.AiDiagnostics?.ApiKey?.Contains(thumbprint) == false)
        {
            /*
             * This is the first property that needs to be encrypted.
             * If this is the case, then the settings file needs to be saved, and that will trigger an encryption since the settings service is also a save provider handler.
             */
            _logger.LogDebug("Data rotation needed for settingsRoot?.AiDiagnostics?.ApiKey");
            // The first match ends the scan, because rotation is a single save whatever field
            // triggered it.
            return true;
        }

        foreach (var connectionString in settingsRoot?.ConnectionStrings ?? [])
        {
            if (!string.IsNullOrWhiteSpace(connectionString.Value) && !connectionString.Value.Contains(thumbprint))
            {
                _logger.LogDebug("Data rotation needed for settingsRoot?.ConnectionStrings");
                return true;
            }
        }

        foreach (var source in settingsRoot?.Settings?.Monitoring?.NonEventViews ?? [])
        {
            if (!string.IsNullOrWhiteSpace(source.Impersonation?.Password) && source.Impersonation?.Password?.Contains(thumbprint) == false)
            {
                _logger.LogDebug("Data rotation needed for nonEventViews.Impersonation?.Password");
                return true;
            }

            if (!string.IsNullOrWhiteSpace(source.OAuthSettings?.ClientSecret) && source.OAuthSettings?.ClientSecret?.Contains(thumbprint) == false)
            {
                _logger.LogDebug("Data rotation needed for nonEventViews.OAuthSettings?.ClientSecret");
                return true;
            }
        }

        foreach (var source in settingsRoot?.Settings?.Monitoring?.AckNackViews ?? [])
        {
            if (!string.IsNullOrWhiteSpace(source.Impersonation?.Password) && source.Impersonation?.Password?.Contains(thumbprint) == false)
            {
                _logger.LogDebug("Data rotation needed for ackNackViews.Impersonation?.Password");
                return true;
            }

            if (!string.IsNullOrWhiteSpace(source.OAuthSettings?.ClientSecret) && source.OAuthSettings?.ClientSecret?.Contains(thumbprint) == false)
            {
                _logger.LogDebug("Data rotation needed for ackNackViews.OAuthSettings?.ClientSecret");
                return true;
            }
        }

        // Every secret is blank or already carries the current thumbprint.
        return false;
    }

    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
        // This will trigger a save provider handler for data protection, which will encrypt the settings file with the new certificate, that will be used to provide data protection.
        // Doing this this will automatically encrypt any new data that is added to the settings file.
        using var scope = _serviceScopeFactory.CreateScope();

        var saveProtectedSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
        // Saves the SettingsRoot held by the container, not the one read from the file in
        // IsDataRotationNeededAsync.
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        await saveProtectedSettingsService.SaveAsync(settingsRoot);
    }
}
