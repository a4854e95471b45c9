using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.DependencyInjection;

using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Generic data rotation service that checks if settings need re-encryption
/// for the CertificateStoreProvider and re-saves them if needed.
/// </summary>
public class SettingsDataRotationService : IDataRotationService
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ILogger<SettingsDataRotationService> _logger;

    public SettingsDataRotationService(ILogger<SettingsDataRotationService> logger, IServiceScopeFactory serviceScopeFactory)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
    }

    /// <summary>
    /// Checks if settings need data rotation for CertificateStoreProvider.
    /// Logic:
    /// - Get encryption certificate to obtain current thumbprint (no certificate → return false)
    /// - Read current appsettings.json file content and deserialize it to SettingsRoot (nothing found → return false)
    /// - For ClientSecret: if not empty and doesn't contain thumbprint → return true
    /// - For ConnectionStrings: if any non-empty value doesn't contain the thumbprint → return true
    /// - Otherwise → return false
    /// </summary>
    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        {
            // Get encryption certificate to get current thumbprint
            ICertificateStore encryptionCertificateStore = scope.ServiceProvider.GetRequiredService<CertificateStoreProvider>().GetEncryptionCertificateStore();

            // A missing certificate means there is nothing to compare against, so rotation is
            // reported as not needed rather than failing.
            X509Certificate2? encryptionCertificate = await encryptionCertificateStore.GetEncryptionCertificateAsync();

            if (encryptionCertificate == null)
            {
                return false;
            }

            // Stored secrets are expected to embed the current certificate's thumbprint, so a
            // plain substring test decides whether a value was protected with this certificate.
            string thumbprint = encryptionCertificate.Thumbprint;

            IWebHostEnvironment env = scope.ServiceProvider.GetRequiredService<IWebHostEnvironment>();

            // Read current appsettings.json file content
            string appSettingsJsonContent = await File.ReadAllTextAsync(Path.Combine(env.ContentRootPath, SettingFileName.Value));
            // Deserialized without the shared serializer options, unlike the background service,
            // so property matching follows the default System.Text.Json rules here.
            SettingsRoot? _settingsRoot = System.Text.Json.JsonSerializer.Deserialize<SettingsRoot>(appSettingsJsonContent);

            if (_settingsRoot == null)
            {
                return false;
            }

            // Empty or whitespace secrets are skipped; only a non-empty secret lacking the
            // thumbprint triggers rotation.
            if (!string.IsNullOrWhiteSpace(_settingsRoot?.Authentication?.ClientSecret) && _settingsRoot?.Authentication?.ClientSecret?.Contains(thumbprint) == false)
            {
                _logger.LogDebug("Data rotation needed for settingsRoot?.Authentication?.ClientSecret");
                return true;
            }

            // Check if all connection strings contain the thumbprint
            foreach (KeyValuePair<string, string> connectionString in _settingsRoot?.ConnectionStrings ?? [])
            {
                // The first non-empty connection string without the thumbprint is enough to report
                // rotation; empty values never count.
                if (!string.IsNullOrWhiteSpace(connectionString.Value) && !connectionString.Value.Contains(thumbprint))
                {
                    _logger.LogDebug("Data rotation needed for settingsRoot?.ConnectionStrings");
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Performs the data rotation by saving all sections (re-encrypts with new certificate).
    /// </summary>
    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
        using IServiceScope scope = _serviceScopeFactory.CreateScope();
        {
            // Resolved inside a fresh scope so scoped services are not held beyond one rotation.
            ISaveProtectedSettingsService saveProtectedSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
            // Saves the SettingsRoot held in the container, not a fresh read of the file, so the
            // written values are whatever that instance holds.
            SettingsRoot settingsRoot = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            await saveProtectedSettingsService.SaveAsync(settingsRoot);
        }
    }
}
