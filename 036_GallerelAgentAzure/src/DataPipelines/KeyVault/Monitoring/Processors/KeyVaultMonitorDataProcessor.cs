/*
 * Turns Key Vault monitoring messages into Resource entries in Resources, one per vault, matched
 * by vault name and a "subscription/resource group" application string. ProcessAsync sends each
 * message down one of three paths. A completion flag only marks initial processing as done. A
 * batch in which any vault is flagged Delete removes the flagged vaults. Any other batch is
 * evaluated vault by vault and added or replaced. Evaluation starts a vault at Success and only
 * raises its status, error code and log text as vault settings, keys, secrets and certificates are
 * checked against the vault's own day limits.
 */
using Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.Processors;

/// <summary>
/// Maintains a list of all discovered Azure Key Vaults and their current health status.
/// </summary>
public class KeyVaultMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ICategoryTypeService _categoryTypes;
    private readonly ILogger<KeyVaultMonitorDataProcessor> _logger;

    /// <summary>
    /// Gets a value indicating whether the initial collection has been completed.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    /// <inheritdoc/>
    /// <summary>Source handled by this processor.</summary>
    public SourceType HandledType => SourceType.MonitoringKeyVault;

    /// <inheritdoc/>
    /// <summary>Resources tracked by this processor.</summary>
    public ResourceCollection Resources { get; } = new();

    /// <summary>
    /// Creates a new processor instance.
    /// </summary>
    public KeyVaultMonitorDataProcessor(ICategoryTypeService categoryTypes, ILogger<KeyVaultMonitorDataProcessor> logger)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
    }

    /// <inheritdoc/>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            var keyVaultData = message.KeyVaultMonitoringType;

            if (keyVaultData is null)
            {
                _logger.LogWarning("Received message with null KeyVaultMonitoringType");
                return Task.CompletedTask;
            }

            // This is checked first, so a completion message's KeyVaults list is never evaluated,
            // even when it is not empty.
            if (keyVaultData.InitialCollectionComplete)
            {
                InitialProsessingComplete = true;
            }
            else if (keyVaultData.KeyVaults.Any(vaultData => vaultData.Delete))
            {
                // Once any vault is flagged Delete, only deletions run; unflagged vaults in the
                // same message are neither added nor updated.
                HandleResourceDeletion(keyVaultData);
            }
            else
            {
                foreach (var vaultData in message.KeyVaultMonitoringType.KeyVaults)
                {
                    // Each evaluation replaces the previous entry for the same vault, so a vault's
                    // status is rebuilt from the current data rather than accumulated across
                    // messages.
                    AddOrUpdate(EvaluateKeyVault(vaultData));
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception is logged and the message is dropped, so one bad message does not stop
            // later ones from being processed.
            _logger.LogError(ex, "Error processing Azure Key Vault data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    private Resource EvaluateKeyVault(KeyVaultData vaultData)
    {
        // Category 28 must match the value RemoveResource filters on. If SubscriptionDisplayName
        // is null, the application becomes "/rg".
        Resource keyVaultResource = new()
        {
            Name = vaultData.VaultName,
            Description = $"Key Vault in {vaultData.ResourceGroup}",
            CategoryId = 28,
            Application = $"{vaultData.SubscriptionDisplayName}/{vaultData.ResourceGroup}",
            ApplicationDescription = $"{vaultData.SubscriptionDisplayName}/{vaultData.ResourceGroup}",
            StatusCode = ResourceStatusCodeDto.Success,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Comparing with false means a null (unknown) setting raises no warning; the same holds
        // for purge protection below.
        if (vaultData.SoftDeleteEnabled == false)
        {
            AppendChildStatus(keyVaultResource, ResourceStatusCodeDto.Warning, "Soft delete disabled");
        }

        if (vaultData.PurgeProtectionEnabled == false)
        {
            AppendChildStatus(keyVaultResource, ResourceStatusCodeDto.Warning, "Purge protection disabled");
        }

        // Evaluate keys
        foreach (var key in vaultData.Keys)
        {
            // Keys, secrets and certificates all go through the same rule, and each item can only
            // raise the vault's status, never lower it.
            var (keyStatus, keyLogText, keyErrorCode) = EvaluateItemStatus(
                key.Enabled, key.ExpiresOn, "Key",
                vaultData.WarningLimit, vaultData.ErrorLimit);
            AppendChildStatus(keyVaultResource, keyStatus, keyLogText, keyErrorCode);
        }

        // Evaluate secrets
        foreach (var secret in vaultData.Secrets)
        {
            var (secretStatus, secretLogText, secretErrorCode) = EvaluateItemStatus(
                secret.Enabled, secret.ExpiresOn, "Secret",
                vaultData.WarningLimit, vaultData.ErrorLimit);
            AppendChildStatus(keyVaultResource, secretStatus, secretLogText, secretErrorCode);
        }

        // Evaluate certificates
        foreach (var certificate in vaultData.Certificates)
        {
            var (certStatus, certLogText, certErrorCode) = EvaluateItemStatus(
                certificate.Enabled, certificate.ExpiresOn, "Certificate",
                vaultData.WarningLimit, vaultData.ErrorLimit);
            AppendChildStatus(keyVaultResource, certStatus, certLogText, certErrorCode);
        }

        return keyVaultResource;
    }

    private static (ResourceStatusCodeDto Status, string LogText, int ErrorCode) EvaluateItemStatus(
        bool? enabled, DateTimeOffset? expiresOn, string itemType, int warningLimit, int errorLimit)
    {
        // Disabled is checked before expiry, so a disabled item that has already expired yields a
        // Warning, not an Error. A null Enabled is treated as enabled.
        if (enabled == false)
        {
            return (ResourceStatusCodeDto.Warning, $"{itemType} is disabled", 0);
        }

        if (expiresOn is not null)
        {
            // With the default limits of 14 and 7 days: an item expiring in 10 days skips the
            // error check (10 > 7) and yields Warning with code 0. One expiring in 3 days yields
            // Error with code 2. One already past yields Error with code 1. The comparisons are
            // inclusive, so exactly 7 days left is an Error.
            var timeLeft = expiresOn.Value - DateTimeOffset.UtcNow;

            if (timeLeft <= TimeSpan.Zero)
            {
                return (ResourceStatusCodeDto.Error, $"One or more Key Vault {itemType}s have expired.", 1);
            }

            if (timeLeft <= TimeSpan.FromDays(errorLimit))
            {
                return (ResourceStatusCodeDto.Error, $"One or more Key Vault {itemType}s expire in less than {errorLimit} days.", 2);
            }

            if (timeLeft <= TimeSpan.FromDays(warningLimit))
            {
                return (ResourceStatusCodeDto.Warning, $"One or more Key Vault {itemType}s expire in less than {warningLimit} days.", 0);
            }
        }

        // Items with no expiry, or with more than warningLimit days left, return an empty text,
        // which AppendChildStatus then ignores.
        return (ResourceStatusCodeDto.Success, string.Empty, 0);
    }

    private static void AppendChildStatus(Resource resource, ResourceStatusCodeDto status, string logText, int errorCode = 0)
    {
        // Keeps the larger enum value, so a later, milder item cannot overwrite an earlier, worse
        // status.
        if (status > resource.StatusCode)
        {
            resource.StatusCode = status;
        }

        // Keeps the largest code. With one expired item (1) and one item expiring soon (2), the
        // vault reports 2.
        if (errorCode > resource.ErrorCode)
        {
            resource.ErrorCode = errorCode;
        }

        // The texts name only the item type, so ten expired secrets give the same line ten times;
        // the ordinal substring check keeps one copy.
        if (!string.IsNullOrEmpty(logText) && !resource.LogText.Contains(logText, StringComparison.Ordinal))
        {
            resource.LogText = string.IsNullOrEmpty(resource.LogText)
                ? logText
                : $"{resource.LogText}\n{logText}";
        }
    }

    private void AddOrUpdate(Resource resource)
    {
        // Matches on name and application with exact, case-sensitive equality.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);
    }

    private void HandleResourceDeletion(KeyVaultMonitoringUnionType keyVaultData)
    {
        foreach (var vaultData in keyVaultData.KeyVaults.Where(vaultData => vaultData.Delete))
        {
            RemoveResource(vaultData.VaultName, vaultData.SubscriptionDisplayName, vaultData.ResourceGroup, 28);
        }
    }

    private void RemoveResource(string name, string subscriptionDisplayName, string resourceGroup, int categoryId)
    {
        // Builds the application string the same way EvaluateKeyVault does, so the lookup can
        // match stored entries.
        string application = $"{subscriptionDisplayName}/{resourceGroup}";
        var removed = Resources.RemoveAll(r => r.Name == name && string.Equals(r.Application, application, StringComparison.OrdinalIgnoreCase) && r.CategoryId == categoryId);
        // No match, such as for a vault that was never added, is only logged; nothing is thrown.
        if (removed == 0)
        {
            _logger.LogWarning("Resource '{Name}' (Application={Application}, CategoryId={CategoryId}) not found for deletion",  name, application, categoryId);
        }
        else
        {
            _logger.LogDebug("Removed deleted resource '{Name}' (CategoryId={CategoryId}) from resources", name, categoryId);
        }
    }
}
