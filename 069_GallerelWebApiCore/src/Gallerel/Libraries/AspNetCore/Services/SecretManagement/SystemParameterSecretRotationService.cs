using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.SecretManagement.Abstractions;
using Gallerel.Libraries.SecretManagement.Providers;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Libraries.AspNetCore.Services.SecretManagement;

/// <summary>
/// Service for rotating encrypted secrets in SystemParameters.
/// Handles re-encryption of ResendWebhookSettings when certificate thumbprint changes.
/// </summary>
public class SystemParameterSecretRotationService : IDataRotationService
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly ILogger<SystemParameterSecretRotationService> _logger;

    private readonly SystemParameterManager _systemParameterManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemParameterSecretRotationService"/> class.
    /// </summary>
    /// <param name="serviceScopeFactory">The dependency injection service scope factory.</param>
    /// <param name="logger">The logger for logging operations.</param>
    /// <param name="systemParameterManager">The system parameter manager.</param>
    public SystemParameterSecretRotationService(
        IServiceScopeFactory serviceScopeFactory,
        ILogger<SystemParameterSecretRotationService> logger,
        SystemParameterManager systemParameterManager)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
        _systemParameterManager = systemParameterManager;
    }

    /// <inheritdoc />
    public async Task<bool> IsDataRotationNeededAsync(CancellationToken cancellationToken)
    {
        // Always reports true; RotateDataAsync itself skips values whose thumbprint already
        // matches.
        return await Task.FromResult(true);
    }

    /// <summary>
    /// Re-encrypts the AI assistant API key with the current certificate when its thumbprint
    /// differs from the one used to encrypt it (e.g. after a certificate rotation).
    /// </summary>
    private async Task RotateAiApiKeyAsync(
        SecretManager secretManager,
        string thumbprint,
        Guid correlationId)
    {
        SystemParameter? aiParameter = _systemParameterManager.GetByKey(SystemParameterKeys.AI);
        AiSettings ai = AiSettings.Parse(aiParameter?.Value);

        string? encryptedApiKey = ai.Config.ApiKey;

        // Nothing to rotate when the parameter or key is absent, or the key already uses this
        // thumbprint; AiSettings.Parse is still reached with a null value when the parameter is
        // missing.
        if (aiParameter == null || encryptedApiKey == null || !ai.NeedsReEncryption(thumbprint))
        {
            return;
        }

        try
        {
            string plainTextApiKey = await secretManager.DecryptAsync(encryptedApiKey);
            ai.Config.ApiKey = await secretManager.EncryptAsync(plainTextApiKey);

            // The parameter is copied through a JSON round trip so the instance held by the
            // manager is not changed; if decryption or encryption throws first, nothing is saved.
            SystemParameter updatedParameter = JsonConvert.DeserializeObject<SystemParameter>(
                JsonConvert.SerializeObject(aiParameter))
                ?? throw new InvalidOperationException("The cached AI system parameter could not be copied.");

            updatedParameter.Value = ai.ToJson();

            _systemParameterManager.Save(updatedParameter, correlationId);

            _logger.LogInformation(
                "Re-encrypted the AI assistant API key with certificate {Thumbprint}",
                thumbprint);
        }
        catch (Exception ex)
        {
            // A failure here is logged and swallowed so the webhook rotation below still runs.
            _logger.LogWarning(ex,
                "Could not re-encrypt the AI assistant API key; the stored value was left untouched.");
        }
    }

    /// <inheritdoc />
    public async Task RotateDataAsync(
        CancellationToken cancellationToken)
    {
        using IServiceScope serviceScope = _serviceScopeFactory.CreateScope();
        var certificateStoreProvider = serviceScope.ServiceProvider.GetRequiredService<CertificateStoreProvider>();

        // Use the write certificate for re-encryption
        ICertificateStore writeCertificateStore = certificateStoreProvider.GetEncryptionCertificateStore();
        System.Security.Cryptography.X509Certificates.X509Certificate2? certificate =
            await writeCertificateStore.GetEncryptionCertificateAsync();

        // Without a current certificate there is no target to re-encrypt to, so both the AI key
        // and the webhooks stay as stored.
        if (certificate == null)
        {
            _logger.LogWarning("No encryption certificate available. Data rotation cannot proceed.");
            return;
        }

        string thumbprint = certificate.Thumbprint;

        var secretManager = serviceScope.ServiceProvider.GetRequiredService<SecretManager>();

        // Get the ResendWebhookSettings from SystemParameters
        SystemParameter? currentSystemParameters = _systemParameterManager.GetByKey(SystemParameterKeys.ResendWebhookSettings);

        // One correlation id is shared by the AI save and the webhook save so both belong to the
        // same rotation run.
        Guid correlationId = SequentialGuid.NewSequentialGuid();

        // Rotate the AI assistant API key held in SystemParameters
        await RotateAiApiKeyAsync(secretManager, thumbprint, correlationId);

        var serializerSettings = new JsonSerializerSettings
        {
            Converters = new System.Collections.Generic.List<JsonConverter>
            {
                new AuthenticationConverter(secretManager.EncryptAsync, secretManager.DecryptAsync)
            }
        };

        // Identity delegates let the settings be parsed without decrypting, so IsEncryptionNeeded
        // can compare the stored thumbprints before any secret is touched.
        JsonSerializerSettings deserializerSettings = new()
        {
            Converters = [
                new AuthenticationConverter(
                async s => s,
                async s => s)
                ]
        };

        var resendWebhookSettings = currentSystemParameters == null ? null : JsonConvert.DeserializeObject<ResendWebhookSettings>(currentSystemParameters.Value, deserializerSettings);

        // A missing parameter or webhook list ends the run after the AI key has already been handled.
        if (resendWebhookSettings == null || resendWebhookSettings.Webhooks == null)
        {
            _logger.LogDebug("No ResendWebhookSettings found or no webhooks configured. No rotation needed.");
            return;
        }

        // Check each webhook for authentication that needs re-encryption
        foreach (ResendWebhookSettings_WebHooks webhook in resendWebhookSettings.Webhooks)
        {
            if (webhook.Authentication != null && await AuthenticationConverter.IsEncryptionNeeded(
                thumbprint,
                webhook.Authentication))
            {
                // Re-serialize with encryption (passwords will be encrypted, thumbprints updated)
                var resendWebhookSettingsV2 = JsonConvert.DeserializeObject<ResendWebhookSettings>(currentSystemParameters!.Value, serializerSettings);
                // The raw stored value is reparsed with the encrypting converter so every
                // webhook's credentials are rewritten under the current certificate in one save,
                // not only the webhook that triggered this.
                currentSystemParameters.Value = JsonConvert.SerializeObject(resendWebhookSettingsV2, serializerSettings);

                // Save updated settings

                _systemParameterManager.Save(currentSystemParameters!, correlationId);
                // One save already covers all webhooks, so checking the rest would only repeat the
                // same rewrite.
                break;
            }
        }
    }

}
