/*
 * Decides whether protected values in the settings file must be rewritten for the current
 * encryption certificate, and performs that rewrite. IsDataRotationNeededAsync loads the
 * certificate and reads the settings file. It returns true as soon as one non-blank secret field
 * does not contain the certificate's thumbprint. RotateDataAsync saves the scoped SettingsRoot
 * built from configuration through ISaveProtectedSettingsService. Each method opens its own DI
 * scope to resolve what it needs.
 */
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SecretManagement.Providers;

using System.Text.Json;

namespace Gallerel.Libraries.SettingsProtection;

public class SettingsDataRotationService : IDataRotationService
{
    /// <summary>
    /// Services are resolved per call rather than in the constructor, so each call gets fresh
    /// scoped instances, such as a SettingsRoot reflecting the configuration at that moment.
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
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var certificateStoreProvider = scope.ServiceProvider.GetRequiredService<CertificateStoreProvider>();

            var store = certificateStoreProvider.GetEncryptionCertificateStore();

            var certificate = await store.GetEncryptionCertificateAsync();

            // Without an encryption certificate there is no thumbprint to compare against, so no
            // rotation is reported.
            if (certificate is null) return false;

            var thumbprint = certificate.Thumbprint;

            var environment = scope.ServiceProvider.GetRequiredService<IWebHostEnvironment>();

            var settingsFilePath = Path.Combine(environment.ContentRootPath, SettingFileName.Value);
            var settingsJson = await File.ReadAllTextAsync(settingsFilePath);

            var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(settingsJson);

            // An empty JSON document of null deserializes to null and is treated as needing no
            // rotation.
            if (settingsRoot == null) return false;

            // Every checked field follows the same rule: a blank value is ignored, and a non-blank
            // value counts as current only if its text contains the thumbprint. Example: with
            // thumbprint AB12, a key value of plain-key lacks AB12, so true is returned at once
            // and no later field is examined.
            if (!string.IsNullOrWhiteSpace(settingsRoot?.AiDiagnostics?.ApiKey) && settingsRoot != null)
            {
                if (settingsRoot.AiDiagnostics?.ApiKey?.Contains(thumbprint) == false)
                {
                    _logger.LogDebug("Data rotation needed for settingsRoot?.AiDiagnostics?.ApiKey");
                    return true;
                }
            }

            // A null dictionary becomes an empty collection and the loop is skipped. Only each
            // entry's Value is checked, never its key.
            foreach (var connString in settingsRoot?.ConnectionStrings ?? [])
            {
                if (!string.IsNullOrWhiteSpace(connString.Value))
                {
                    if (!connString.Value.Contains(thumbprint))
                    {
                        _logger.LogDebug("Data rotation needed for settingsRoot?.ConnectionStrings");
                        return true;
                    }
                }
            }

            // The monitoring lists are checked in a fixed order. First ActiveMqs ConnectionString
            // and Password, then AnypointMqs Password, then ServiceBuses ClientSecret and their
            // SASKeys connection strings. A missing Settings, Monitoring or list counts as empty.
            foreach (var activeMq in settingsRoot?.Settings?.Monitoring?.ActiveMqs ?? [])
            {
                if (!string.IsNullOrWhiteSpace(activeMq.ConnectionString))
                {
                    if (activeMq.ConnectionString?.Contains(thumbprint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for activeMqs.ConnectionString");
                        return true;
                    }
                }

                if (!string.IsNullOrWhiteSpace(activeMq.Password))
                {
                    if (activeMq.Password?.Contains(thumbprint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for activeMqs.Password");
                        return true;
                    }
                }
            }

            foreach (var anypointMq in settingsRoot?.Settings?.Monitoring?.AnypointMqs ?? [])
            {
                if (!string.IsNullOrWhiteSpace(anypointMq.Password))
                {
                    if (anypointMq.Password?.Contains(thumbprint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for anypointMqs.Password");
                        return true;
                    }
                }
            }

            foreach (var serviceBus in settingsRoot?.Settings?.Monitoring?.ServiceBuses ?? [])
            {
                if (!string.IsNullOrWhiteSpace(serviceBus.ClientSecret))
                {
                    if (serviceBus.ClientSecret?.Contains(thumbprint) == false)
                    {
                        _logger.LogDebug("Data rotation needed for serviceBuses.ClientSecret");
                        return true;
                    }
                }

                // SASKeys are nested under each service bus entry, and a null list is skipped.
                foreach (var item in serviceBus.SASKeys ?? [])
                {
                    if (!string.IsNullOrWhiteSpace(item.ConnectionString))
                    {
                        if (item.ConnectionString?.Contains(thumbprint) == false)
                        {
                            _logger.LogDebug("Data rotation needed for sASKeys.ConnectionString");
                            return true;
                        }
                    }
                }
            }

        }

        // Reached when every non-blank checked field contains the thumbprint, or when none of them
        // is set.
        return false;
    }
    /// <summary>
    /// Saves the SettingsRoot composed from the current options snapshots rather than re-reading
    /// the file. What SaveAsync then writes is decided by the save service.
    /// </summary>
    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var service = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
            var settings = scope.ServiceProvider.GetRequiredService<SettingsRoot>();

            await service.SaveAsync(settings);
        }
    }
}
