/*
 * Checks whether any stored secret in the settings file lacks the current encryption certificate's
 * thumbprint, and on request re-saves the settings through ISaveProtectedSettingsService.
 * IsDataRotationNeededAsync reads the file from disk and tests each non-blank secret for the
 * thumbprint as a substring, stopping at the first secret that lacks it. RotateDataAsync writes
 * the container's SettingsRoot back through the save service, which runs every section through
 * Protect before persisting. Both methods resolve their services from a new scope per call.
 */
using System.Text.Json;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;

namespace Gallerel.Libraries.SettingsProtection;

public class SettingsDataRotationService : IDataRotationService
{
    /// <summary>
    /// Each call creates its own scope, so scoped services resolved there are disposed when the
    /// method returns.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ILogger<SettingsDataRotationService> _logger;

    public SettingsDataRotationService(ILogger<SettingsDataRotationService> logger, IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
    }

    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
        using var scope = _serviceScopeFactory.CreateScope();
        var certificateStore = scope.ServiceProvider.GetRequiredService<CertificateStoreProvider>().GetEncryptionCertificateStore();
        var certificate = await certificateStore.GetEncryptionCertificateAsync();

        // With no encryption certificate there is nothing to compare against, so rotation is
        // reported as not needed.
        if (certificate is null)
            return false;

        var thumbprint = certificate.Thumbprint;

        var webHostEnvironment = scope.ServiceProvider.GetRequiredService<IWebHostEnvironment>();

        // Read the settings file
        var appsettingsPath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
        // Reads the file on disk rather than the container's SettingsRoot, so the check reflects
        // what was last persisted; a missing file throws from ReadAllTextAsync.
        var appsettingsJson = await File.ReadAllTextAsync(appsettingsPath);
        // A file holding the JSON literal null gives null and returns false below; malformed JSON
        // throws.
        var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(appsettingsJson);

        if (settingsRoot is null)
            return false;

        if (!string.IsNullOrWhiteSpace(settingsRoot?.AiDiagnostics?.ApiKey) && settingsRoot != null)
        {
            // Example: with thumbprint T, an API key whose stored text does not contain T anywhere
            // returns true at once, and no later secret is checked.
            if (settingsRoot.AiDiagnostics?.ApiKey?.Contains(thumbprint) == false)
            {
                _logger.LogDebug("Data rotation needed for settingsRoot?.AiDiagnostics?.ApiKey");
                return true;
            }
        }

        // A missing connection-strings section gives an empty loop; blank values are skipped.
        foreach (var connectionStringKeyValue in settingsRoot?.ConnectionStrings ?? new Dictionary<string, string>()!)
        {
            if (!string.IsNullOrWhiteSpace(connectionStringKeyValue.Value) && !connectionStringKeyValue.Value.Contains(thumbprint))
            {
                _logger.LogDebug("Data rotation needed for settingsRoot?.ConnectionStrings");
                return true;
            }
        }

        // WebServices
        foreach (var webService in settingsRoot?.Settings?.Monitoring?.WebServices ?? new List<Gallerel.Agent.WebServices.Settings.WebServiceConfiguration>())
        {
            // These four fields are the same ones Protect encrypts; a blank or missing field is
            // skipped rather than counted as needing rotation.
            if (!string.IsNullOrWhiteSpace(webService.Request?.Impersonation?.Password))
            {
                if (webService.Request?.Impersonation?.Password?.Contains(thumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for webServices.Request?.Impersonation?.Password");
                    return true;
                }
            }
            if (!string.IsNullOrWhiteSpace(webService.Request?.BasicAuthentication?.Password))
            {
                if (webService.Request?.BasicAuthentication?.Password?.Contains(thumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for webServices.Request?.BasicAuthentication?.Password");
                    return true;
                }
            }
            if (!string.IsNullOrWhiteSpace(webService.Request?.OAuth2Authentication?.ClientSecret))
            {
                if (webService.Request?.OAuth2Authentication?.ClientSecret?.Contains(thumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for webServices.Request?.OAuth2Authentication?.ClientSecret");
                    return true;
                }
            }
            if (!string.IsNullOrWhiteSpace(webService.Request?.TokenUserNamePasswordAuthentication?.Password))
            {
                if (webService.Request?.TokenUserNamePasswordAuthentication?.Password?.Contains(thumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for webServices.Request?.TokenUserNamePasswordAuthentication?.Password");
                    return true;
                }
            }
        }
        // Reached only when every non-blank secret contains the thumbprint, or when there are
        // none.
        return false;
    }

    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
        using var scope = _serviceScopeFactory.CreateScope();

        // Saving runs every section through Protect, which skips values already starting with
        // "PROTECTED_", and then writes the result through the subclass's PersistAsync.
        var settingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
        var settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

        await settingsService.SaveAsync(settingsRoot);
    }
}
