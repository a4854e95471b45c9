/*
 * Decides whether the persisted protected settings need re-protecting and, when asked, saves them
 * again. IsDataRotationNeededAsync checks each protected value in the persisted text for the
 * thumbprint of the current encryption certificate. RotateDataAsync writes the in-memory
 * SettingsRoot back through the save service. Each call opens its own DI scope, so the scoped
 * services it resolves are fresh and are disposed when the call ends.
 */
using System.Text.Json;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Re-protects the settings when a protected value was not encrypted with the current encryption certificate.
/// </summary>
public class SettingsDataRotationService(ILogger<SettingsDataRotationService> logger, IServiceScopeFactory serviceScopeFactory) : IDataRotationService
{
    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
        using var scope = serviceScopeFactory.CreateScope();

        var certificate = await scope.ServiceProvider.GetRequiredService<CertificateStoreProvider>()
            .GetEncryptionCertificateStore().GetEncryptionCertificateAsync();
        // Without an encryption certificate there is no thumbprint to compare against, so no
        // rotation is reported.
        if (certificate == null)
            return false;

        // The persisted text still holds the protected values, which carry the thumbprint of the
        // certificate that encrypted them.
        var json = await scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>().ReadPersistedAsync();
        var settingsRoot = json == null ? null : JsonSerializer.Deserialize<SettingsRoot>(json, SettingsJsonSerializerOptions.JsonSerializerOptions);
        // A missing persisted text reaches this check as null too. Malformed JSON instead throws
        // from Deserialize and the exception propagates to the caller.
        if (settingsRoot == null)
            return false;

        var protectedValues = (settingsRoot.ConnectionStrings?.Values ?? Enumerable.Empty<string>())
            .Append(settingsRoot.AiDiagnostics?.ApiKey)
            .Concat(settingsRoot.Settings?.Monitoring?.Subscriptions?.Select(subscription => subscription.ClientSecret) ?? []);
        // Null and blank values are skipped, including a null ApiKey appended above. Contains is
        // an ordinal, case-sensitive substring test, so a thumbprint in other casing counts as
        // missing. Example: values [text containing the thumbprint, "", null] give false.
        var needed = protectedValues.Any(value => !string.IsNullOrWhiteSpace(value) && !value.Contains(certificate.Thumbprint));
        if (needed)
            logger.LogDebug("Data rotation needed for the protected settings");

        return needed;
    }

    public async Task RotateDataAsync(CancellationToken cancellationToken)
    {
        using var scope = serviceScopeFactory.CreateScope();

        // Saves the SettingsRoot resolved from the scope, not the text deserialized during the
        // check.
        await scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>()
            .SaveAsync(scope.ServiceProvider.GetRequiredService<SettingsRoot>());
    }
}
