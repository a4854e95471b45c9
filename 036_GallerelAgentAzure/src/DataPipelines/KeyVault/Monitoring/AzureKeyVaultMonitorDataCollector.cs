/*
 * Gathers an inventory of Azure Key Vaults and their keys, secrets and certificates, and writes
 * one message per vault to a pipeline channel on each collection cycle. For every enabled
 * subscription with Key Vault monitoring turned on, it lists vaults through Azure Resource
 * Manager, filters them by resource group, and reads item properties through the data-plane
 * clients using the same credential. Each vault written is recorded in a missed-cycle counter map.
 * After the first cycle, a vault missing for enough consecutive cycles gets a deletion message and
 * is dropped from tracking. The first cycle instead ends with an empty message that carries the
 * update interval and the initial-completion flag. Reload swaps the configuration and interval
 * used by later cycles.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

using Azure.Identity;
using Azure.ResourceManager;
using Azure.ResourceManager.KeyVault;
using Azure.ResourceManager.Resources;
using Azure.Security.KeyVault.Certificates;
using Azure.Security.KeyVault.Keys;
using Azure.Security.KeyVault.Secrets;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.Models;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Abstractions;

using KeyVaultData = Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.Models.KeyVaultData;
using KeyVaultKeyData = Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.Models.KeyVaultKeyData;
using KeyVaultSecretData = Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.Models.KeyVaultSecretData;
using KeyVaultCertificateData = Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring.Models.KeyVaultCertificateData;

namespace Gallerel.Agent.Azure.DataPipelines.KeyVault.Monitoring;

public class AzureKeyVaultMonitorDataCollector(
    ILogger<AzureKeyVaultMonitorDataCollector> logger,
    IOptions<AgentSettingsModel> options,
    Gallerel.Agent.Azure.Services.IAzureActionCacheInvalidator? actionCacheInvalidator = null
    ) : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Maps a tracking key (subscription display name, resource group, vault name) to the number of
    /// consecutive cycles it has been missed; 0 means it was written in the latest cycle.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _lastSeenResources = new();
    /// <summary>
    /// Keyed by strings that ResetLastProcessedTimeForConfiguration matches by a contained
    /// configuration id.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _lastProcessedTime = new();
    private readonly ILogger<AzureKeyVaultMonitorDataCollector> _logger = logger;
    /// <summary>
    /// Not readonly because Reload replaces both this and the interval below; the next cycle reads
    /// the new values.
    /// </summary>
    private Gallerel.Agent.Azure.Settings.Monitoring _monitoringConfig = options.Value.Monitoring;
    private int _globalInterval = options.Value.Monitoring.IntervalInSeconds;
    /// <summary>
    /// False until the first GetDataAsync call reaches its finally block; it decides between
    /// sending the initial interval message and running missed-resource processing.
    /// </summary>
    private bool _initialCollectionComplete;
    /// <summary>
    /// Example: a vault written in cycle 5 and then missed in cycles 6, 7 and 8 counts 1, 2, 3, so
    /// its deletion is sent in cycle 8.
    /// </summary>
    private const int DELETION_THRESHOLD = 3;
    /// <summary>
    /// ProcessMissingResourcesAsync splits tracking keys on this separator and expects exactly
    /// three parts, so a name containing it yields a key that is skipped at deletion time.
    /// </summary>
    private const string KeySeparator = ">>>";
    private readonly Gallerel.Agent.Azure.Services.IAzureActionCacheInvalidator? _actionCacheInvalidator = actionCacheInvalidator;

    /// <summary>
    /// Returns true when collection finishes and false when it throws. Any exception, including
    /// cancellation coming out of collection, is logged here rather than rethrown, and the finally
    /// block runs in either case.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // A new bag on every call, so "seen" always means written during this cycle only.
        var seenThisCycle = new ConcurrentBag<string>();

        try
        {
            await CollectKeyVaultDataAsync(writer, seenThisCycle, stoppingToken);
            return true;
        }
        catch (Exception e)
        {
            this._logger.LogError(e, "An error occurred while collecting Azure Key Vault data.");
            return false;
        }
        finally
        {
            // Send an empty message with the update interval IMMEDIATELY after the first collection cycle
            // This ensures the client gets the interval setting before waiting
            if (!this._initialCollectionComplete)
            {
                await writer.WriteAsync(new MonitorUnionType()
                {
                    Type = SourceType.MonitoringKeyVault,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                    KeyVaultMonitoringType = new KeyVaultMonitoringUnionType()
                    {
                        InitialCollectionComplete = true,
                        KeyVaults = []
                    }
                }, stoppingToken);
                this._initialCollectionComplete = true;
                this._logger.LogInformation("Initial collection cycle for Azure Key Vault monitoring completed.");

                // Skip deletion popup in the initial cycle: on a service restart the in-memory
                // dictionary is always empty, so every resource would be marked "not seen" and
                // trigger a purge of all existing popups.
            }
            else
            {
                // Check for resources that haven't been seen and send deletion messages with threshold
                await this.ProcessMissingResourcesAsync(writer, seenThisCycle, stoppingToken);
            }
        }
    }

    /// <summary>
    /// Extracts the resource group name from an Azure resource identifier.
    /// Uses Azure SDK's ResourceIdentifier.ResourceGroupName which is more robust than string manipulation.
    /// </summary>
    /// <param name="resourceId">The Azure resource identifier.</param>
    /// <returns>The resource group name in lowercase for consistent comparison.</returns>
    private static string ExtractResourceGroup(global::Azure.Core.ResourceIdentifier resourceId)
    {
        // Ids with no resource group segment give an empty string rather than null.
        return (resourceId.ResourceGroupName ?? string.Empty).ToLowerInvariant();
    }

    /// <summary>
    /// Errors are contained at two levels: a failing vault is logged and the loop moves on, while a
    /// failing subscription setup or vault enumeration abandons only that subscription.
    /// Cancellation from stoppingToken is the one failure rethrown at both levels.
    /// </summary>
    private async Task CollectKeyVaultDataAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {
        this._logger.LogDebug("Collecting Key Vault data (keys, secrets, certificates) from Azure...");

        // Keys compare case-insensitively, so the same vault is written at most once per cycle
        // even if listed twice or configured under two entries with the same subscription id.
        var exportedResourceIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var subscription in this._monitoringConfig.Subscriptions.Where(s => s.Enabled))
        {
            if (subscription.KeyVault == null || !subscription.KeyVault.Enabled)
                continue;

            try
            {
                // Built once per subscription and reused for the data-plane key, secret and
                // certificate clients, so both the listing and the item reads run as the same
                // service principal.
                var credential = Gallerel.Agent.Azure.Services.AzureCredentialHelper.CreateCredential(
                    subscription.TenantId,
                    subscription.ClientId,
                    subscription.ClientSecret);

                var armClient = Gallerel.Agent.Azure.Services.AzureCredentialHelper.CreateArmClient(credential);
                var subscriptionResource = armClient.GetSubscriptionResource(
                    SubscriptionResource.CreateResourceIdentifier(subscription.SubscriptionId));

                // Pages are fetched lazily; an error while fetching a page escapes to the
                // subscription-level catch and ends the loop for the remaining vaults of this
                // subscription.
                await foreach (var keyVaultResource in subscriptionResource.GetKeyVaultsAsync(cancellationToken: stoppingToken))
                {
                    // Filter by resource group first — avoid expensive API calls for out-of-scope vaults
                    var resourceGroup = ExtractResourceGroup(keyVaultResource.Id);
                    if (!subscription.IsResourceGroupEnabled(resourceGroup))
                    {
                        continue;
                    }

                    // Deduplicate: skip vaults already collected in this cycle
                    var resourceKey = $"{subscription.SubscriptionId}:{keyVaultResource.Data.Name}";
                    if (!exportedResourceIds.Add(resourceKey))
                    {
                        continue;
                    }

                    try
                    {
                        // Lets a stop request end the cycle before more vault work starts.
                        stoppingToken.ThrowIfCancellationRequested();

                        var vaultData = keyVaultResource.Data;
                        var properties = vaultData.Properties;

                        var keys = new List<KeyVaultKeyData>();
                        var secrets = new List<KeyVaultSecretData>();
                        var certificates = new List<KeyVaultCertificateData>();

                        // Without a vault URI the three lists stay empty, but the vault is still
                        // written with zero counts.
                        if (properties.VaultUri != null)
                        {
                            // The three collectors run in sequence, and each swallows its own
                            // non-cancellation errors. A denied or failed listing leaves only that
                            // list empty or partly filled while the others still fill.
                            await this.CollectKeysAsync(properties.VaultUri, credential, vaultData.Name, keys, stoppingToken);
                            await this.CollectSecretsAsync(properties.VaultUri, credential, vaultData.Name, resourceGroup, subscription.DisplayName, secrets, stoppingToken);
                            await this.CollectCertificatesAsync(properties.VaultUri, credential, vaultData.Name, resourceGroup, subscription.DisplayName, certificates, stoppingToken);
                        }

                        // Counts come from the filtered lists, so managed keys and secrets are
                        // never counted.
                        var keyVaultData = new KeyVaultData
                        {
                            VaultName = vaultData.Name,
                            VaultUri = properties.VaultUri?.ToString(),
                            ResourceGroup = resourceGroup,
                            SubscriptionId = subscription.SubscriptionId,
                            SubscriptionDisplayName = subscription.DisplayName,
                            Location = vaultData.Location.ToString(),
                            SkuName = properties.Sku?.Name.ToString(),
                            TenantId = properties.TenantId.ToString(),
                            SoftDeleteEnabled = properties.EnableSoftDelete,
                            SoftDeleteRetentionDays = properties.SoftDeleteRetentionInDays,
                            PurgeProtectionEnabled = properties.EnablePurgeProtection,
                            EnableRbacAuthorization = properties.EnableRbacAuthorization,
                            EnabledForDeployment = properties.EnabledForDeployment,
                            EnabledForDiskEncryption = properties.EnabledForDiskEncryption,
                            EnabledForTemplateDeployment = properties.EnabledForTemplateDeployment,
                            PublicNetworkAccess = properties.PublicNetworkAccess,
                            SecretCount = secrets.Count,
                            CertificateCount = certificates.Count,
                            KeyCount = keys.Count,
                            CreatedAtUtc = vaultData.SystemData?.CreatedOn,
                            WarningLimit = subscription.KeyVault.WarningLimit,
                            ErrorLimit = subscription.KeyVault.ErrorLimit,
                            Keys = keys,
                            Secrets = secrets,
                            Certificates = certificates
                        };

                        // The vault is marked as seen only after the channel write succeeds; if
                        // the write throws, the vault stays unmarked and the warning below is
                        // logged.
                        await this.WriteKeyVaultDataAsync(writer, keyVaultData, seenThisCycle, stoppingToken);

                        this._logger.LogDebug("Collected Key Vault '{VaultName}' in resource group '{ResourceGroup}': Keys={KeyCount}, Secrets={SecretCount}, Certificates={CertificateCount}", vaultData.Name, resourceGroup, keys.Count, secrets.Count, certificates.Count);
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        this._logger.LogWarning(ex, "Error collecting data for Key Vault '{VaultName}' in subscription '{SubscriptionId}'", keyVaultResource.Data.Name, subscription.SubscriptionId);
                    }
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Error setting up Azure connection for subscription '{SubscriptionId}' while collecting Key Vault data", subscription.SubscriptionId);
            }
        }
    }

    /// <summary>
    /// Appends into the caller's list, so any items added before a failure remain and are reported.
    /// </summary>
    private async Task CollectKeysAsync(Uri vaultUri, ClientSecretCredential credential, string vaultName, List<KeyVaultKeyData> keys, CancellationToken stoppingToken)
    {
        try
        {
            var keyClient = new KeyClient(vaultUri, credential);

            await foreach (var key in keyClient.GetPropertiesOfKeysAsync(stoppingToken))
            {
                stoppingToken.ThrowIfCancellationRequested();

                // Managed keys are those whose lifetime is controlled by a certificate; they are
                // left out of both the list and KeyCount.
                if (!key.Managed)
                {
                    keys.Add(new KeyVaultKeyData
                    {
                        KeyName = key.Name,
                        Enabled = key.Enabled,
                        ExpiresOn = key.ExpiresOn,
                        Managed = key.Managed
                    });
                }
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            throw;
        }
        catch (global::Azure.RequestFailedException ex) when (ex.Status == 403)
        {
            this._logger.LogWarning("Access denied listing keys in Key Vault '{VaultName}'. Ensure the service principal has appropriate access policies or RBAC roles.", vaultName);
        }
        catch (Exception ex)
        {
            this._logger.LogWarning(ex, "Error collecting keys for Key Vault '{VaultName}'", vaultName);
        }
    }

    private async Task CollectSecretsAsync(Uri vaultUri, ClientSecretCredential credential, string vaultName, string resourceGroup, string subscriptionDisplayName, List<KeyVaultSecretData> secrets, CancellationToken stoppingToken)
    {
        try
        {
            var secretClient = new SecretClient(vaultUri, credential);

            // Only property listings are read; secret values are never fetched.
            await foreach (var secret in secretClient.GetPropertiesOfSecretsAsync(stoppingToken))
            {
                stoppingToken.ThrowIfCancellationRequested();

                if (!secret.Managed)  // Skip Key Vault manager certificate-generated secrets
                {
                    secrets.Add(new KeyVaultSecretData
                    {
                        SecretName = secret.Name,
                        VaultName = vaultName,
                        ResourceGroup = resourceGroup,
                        SubscriptionDisplayName = subscriptionDisplayName,
                        ContentType = secret.ContentType,
                        Enabled = secret.Enabled,
                        ExpiresOn = secret.ExpiresOn,
                        NotBefore = secret.NotBefore,
                        CreatedOn = secret.CreatedOn,
                        UpdatedOn = secret.UpdatedOn,
                        Managed = secret.Managed,
                        RecoveryLevel = secret.RecoveryLevel
                    });
                }
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            throw;
        }
        catch (global::Azure.RequestFailedException ex) when (ex.Status == 403)
        {
            this._logger.LogWarning("Access denied listing secrets in Key Vault '{VaultName}'. Ensure the service principal has appropriate access policies or RBAC roles.", vaultName);
        }
        catch (Exception ex)
        {
            this._logger.LogWarning(ex, "Error collecting secrets for Key Vault '{VaultName}'", vaultName);
        }
    }

    /// <summary>
    /// Unlike keys and secrets, certificates are not filtered, so every listed certificate counts
    /// toward CertificateCount.
    /// </summary>
    private async Task CollectCertificatesAsync(Uri vaultUri, ClientSecretCredential credential, string vaultName, string resourceGroup, string subscriptionDisplayName, List<KeyVaultCertificateData> certificates, CancellationToken stoppingToken)
    {
        try
        {
            var certificateClient = new CertificateClient(vaultUri, credential);

            await foreach (var certificate in certificateClient.GetPropertiesOfCertificatesAsync(cancellationToken: stoppingToken))
            {
                stoppingToken.ThrowIfCancellationRequested();

                certificates.Add(new KeyVaultCertificateData
                {
                    CertificateName = certificate.Name,
                    VaultName = vaultName,
                    ResourceGroup = resourceGroup,
                    SubscriptionDisplayName = subscriptionDisplayName,
                    Enabled = certificate.Enabled,
                    ExpiresOn = certificate.ExpiresOn,
                    NotBefore = certificate.NotBefore,
                    CreatedOn = certificate.CreatedOn,
                    UpdatedOn = certificate.UpdatedOn,
                    RecoveryLevel = certificate.RecoveryLevel,
                    Thumbprint = certificate.X509ThumbprintString
                });
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
            throw;
        }
        catch (global::Azure.RequestFailedException ex) when (ex.Status == 403)
        {
            this._logger.LogWarning("Access denied listing certificates in Key Vault '{VaultName}'. Ensure the service principal has appropriate access policies or RBAC roles.", vaultName);
        }
        catch (Exception ex)
        {
            this._logger.LogWarning(ex, "Error collecting certificates for Key Vault '{VaultName}'", vaultName);
        }
    }

    /// <summary>
    /// Sends one vault per message, with the current interval attached, and then records its
    /// tracking key for missed-cycle counting.
    /// </summary>
    protected async Task WriteKeyVaultDataAsync(ChannelWriter<MonitorUnionType> writer, KeyVaultData vaultData, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {
        var monitoringDataObj = new KeyVaultMonitoringUnionType()
        {
            KeyVaults = [vaultData]
        };

        var messageToPipeline = new MonitorUnionType()
        {
            Type = SourceType.MonitoringKeyVault,
            KeyVaultMonitoringType = monitoringDataObj,
            ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval)
        };

        await writer.WriteAsync(messageToPipeline, stoppingToken);

        // Mark resource as seen
        var key = CreateResourceTrackingKey(
            vaultData.SubscriptionDisplayName,
            vaultData.ResourceGroup,
            vaultData.VaultName);

        this.MarkResourceAsSeen(key, seenThisCycle);
    }

    /// <summary>
    /// Tracking state and the initial-completion flag are kept. Vaults that drop out of scope after
    /// a reload are removed through the normal missed-cycle path, after the threshold is reached.
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        this._monitoringConfig = settings.Monitoring;
        this._globalInterval = settings.Monitoring.IntervalInSeconds;
        // Invalidation only happens when an invalidator was supplied to the constructor.
        this._actionCacheInvalidator?.InvalidateCategoryFamilies("keyvault");
        this._logger.LogInformation("Azure Key Vault monitor data collector configuration reloaded.");
    }

    public void ResetLastProcessedTimeForConfiguration(Guid id)
    {
        // Matches by substring on the id's default hyphenated text form.
        var keysToReset = this._lastProcessedTime.Keys
            .Where(k => k.Contains(id.ToString()))
            .ToList();

        foreach (var key in keysToReset)
        {
            // Set to DateTime.MinValue to force re-processing
            this._lastProcessedTime[key] = DateTime.MinValue;
        }
    }

    private void MarkResourceAsSeen(string key, ConcurrentBag<string> seenThisCycle)
    {
        seenThisCycle.Add(key);
        // Resets the counter to 0 for both new and already-tracked keys.
        _ = this._lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0);
    }

    /// <summary>
    /// Works in two passes: first it raises the counters and picks the keys that reached the
    /// threshold, then it sends a deletion for each picked key.
    /// </summary>
    private async Task ProcessMissingResourcesAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentBag<string> seenThisCycle, CancellationToken stoppingToken)
    {
        var keysToDelete = new List<string>();

        // Iterates a snapshot so the counters can be updated inside the loop.
        foreach (var kvp in this._lastSeenResources.ToArray())
        {
            var resourceKey = kvp.Key;

            // ConcurrentBag has no set lookup, so this is a linear scan through the bag for each
            // tracked key.
            if (!seenThisCycle.Contains(resourceKey))
            {
                // The key is already present here, so this increments the stored count; for
                // example, 2 becomes 3, which reaches the threshold.
                var missedCycles = this._lastSeenResources.AddOrUpdate(resourceKey, 1, (_, oldCount) => oldCount + 1);

                if (missedCycles >= DELETION_THRESHOLD)
                {
                    keysToDelete.Add(resourceKey);
                    this._logger.LogInformation("KeyVault: Resource '{Key}' not seen for {Cycles} cycles, marking for deletion", resourceKey, missedCycles);
                }
            }
        }

        // An entry is removed only after its deletion message is written. A failed write leaves
        // the entry in place, so it qualifies again next cycle with a higher count.
        foreach (var key in keysToDelete)
        {
            try
            {
                var parts = key.Split(KeySeparator);

                if (parts.Length != 3)
                    continue;

                var subscriptionName = parts[0];
                var resourceGroup = parts[1];
                var vaultName = parts[2];

                this._logger.LogInformation("KeyVault: Sending deletion message for '{Key}'", key);

                // The deletion payload carries only the identifying fields from the tracking key,
                // plus Delete set to true.
                var deleteMonitoringDataObj = new KeyVaultMonitoringUnionType()
                {
                    KeyVaults =
                    [
                        new KeyVaultData
                        {
                            VaultName = vaultName,
                            ResourceGroup = resourceGroup,
                            SubscriptionDisplayName = subscriptionName,
                            Delete = true
                        }
                    ]
                };

                var deletion = new MonitorUnionType()
                {
                    Type = SourceType.MonitoringKeyVault,
                    KeyVaultMonitoringType = deleteMonitoringDataObj,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval)
                };

                await writer.WriteAsync(deletion, stoppingToken);

                _ = this._lastSeenResources.TryRemove(key, out _);
                this._logger.LogDebug("KeyVault: Removed '{Key}' from tracking dictionary after deletion", key);
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "KeyVault: Error processing deletion for '{Key}'", key);
            }
        }
    }

    /// <summary>
    /// Example: display name "Prod", resource group "rg1" and vault "kv1" give
    /// "Prod&gt;&gt;&gt;rg1&gt;&gt;&gt;kv1", which splits back into exactly three parts.
    /// </summary>
    private static string CreateResourceTrackingKey(string subscriptionDisplayName, string resourceGroup, string vaultName)
    {
        return string.Join(KeySeparator, subscriptionDisplayName, resourceGroup, vaultName);
    }
}
