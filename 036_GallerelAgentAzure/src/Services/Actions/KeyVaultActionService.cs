/*
 * Serves Key Vault actions: both view-model methods split the application name, look up
 * subscription settings, read the vault with its keys and secrets through KeyVaultManager and its
 * certificates through a CertificateClient, then return an anonymous object with HTML expiry
 * status per item. EditThresholdsAsync validates warning and error day limits, writes them into
 * the subscription's KeyVault configuration and saves the whole current settings object through
 * the protected settings service. Remote reads log non-cancellation failures as warnings and
 * return null or empty lists. Missing thresholds fall back to 14 warning days and 7 error days.
 */
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.KeyVault;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.KeyVault;
using Gallerel.Libraries.SettingsProtection;
using Polly;
using Azure.Identity;
using Azure.Security.KeyVault.Certificates;

namespace Gallerel.Agent.Azure.Services.Actions;

public class KeyVaultActionService : IKeyVaultActionService
{
    private readonly ILogger<KeyVaultActionService> _logger;
    private readonly IAzureApiConnectionFactory _connectionFactory;
    /// <summary>
    /// Handed to the AgentHelper lookups on each call rather than captured as a snapshot at
    /// construction.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
    private readonly IAzurePortalLinkService _portalLinkService;
    /// <summary>
    /// Persists the full AgentSettingsModel after a threshold edit; nothing else in this class
    /// writes settings.
    /// </summary>
    private readonly ISaveProtectedSettingsService _saveProtectedSettingsService;

    public KeyVaultActionService(
        ILogger<KeyVaultActionService> logger,
        IAzureApiConnectionFactory connectionFactory,
        IOptionsMonitor<AgentSettingsModel> settings,
        ISubscriptionDisplayNameCache subscriptionDisplayNameCache,
        IAzurePortalLinkService portalLinkService,
        ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        _logger = logger;
        _connectionFactory = connectionFactory;
        _settings = settings;
        _subscriptionDisplayNameCache = subscriptionDisplayNameCache;
        _portalLinkService = portalLinkService;
        _saveProtectedSettingsService = saveProtectedSettingsService;
    }

    /// <summary>
    /// Checks vault name, subscription id and resource group in that order and returns the first
    /// failure as a failed result instead of throwing.
    /// </summary>
    public Task<KeyVaultDetailsResult> GetDetailsAsync(string vaultName, string subscriptionId, string resourceGroupName, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Getting details for Key Vault '{VaultName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup})",
            vaultName, subscriptionId, resourceGroupName);

        if (string.IsNullOrWhiteSpace(vaultName))
        {
            // vaultName can be null on this branch, so an empty string is reported in its place.
            return Task.FromResult(KeyVaultDetailsResult.Failed(vaultName ?? string.Empty, "Vault name is required", "The vaultName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(KeyVaultDetailsResult.Failed(vaultName, "Subscription ID is required", "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(KeyVaultDetailsResult.Failed(vaultName, "Resource group name is required", "The resourceGroupName parameter cannot be null or empty."));
        }

        _logger.LogWarning("Get details operation not yet implemented - awaiting Gallerel.Libraries.Azure integration");
        return Task.FromResult(KeyVaultDetailsResult.Failed(vaultName, $"Get details operation for Key Vault '{vaultName}' is not yet implemented", "This feature requires Gallerel.Libraries.Azure integration. See prd.md section 7."));
    }

    /// <summary>
    /// Builds the model synchronously and wraps it in a completed task. Exceptions from name
    /// splitting, subscription lookup or portal link creation are logged and rethrown, while vault,
    /// key, secret and certificate read failures are already turned into empty data by the helpers.
    /// </summary>
    public Task<object> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting Key Vault details view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            // Only the environment and resource group parts are kept; the middle part is
            // discarded.
            AgentHelper.SplitApplicationName(applicationName, out var environment, out _, out var resourceGroupName);

            // The subscription can be null; every later use is null-conditional, so no match gives
            // empty fields and the helpers skip all Azure calls.
            var subscription = AgentHelper.GetSubscription(resourceGroupName, _settings);
            var keyVaultSettings = subscription?.KeyVault;
            // True when the subscription has no KeyVault section; then the model shows warning 14,
            // error 7 and an empty description.
            var thresholdsMissing = keyVaultSettings is null;
            var warningDaysThreshold = keyVaultSettings?.WarningLimit ?? 14;
            var errorDaysThreshold = keyVaultSettings?.ErrorLimit ?? 7;
            var description = keyVaultSettings?.Description ?? string.Empty;

            var keyVault = GetKeyVault(subscription, resourceName, environment, cancellationToken);
            var keyVaultUri = keyVault?.KeyVaultUrl;
            // Keys and secrets share one projection through their common KeyVaultKeySecretBase; a
            // vault, or a list, that is null gives an empty array.
            var keys = keyVault?.Keys is not null
                ? [.. keyVault.Keys.Select(item => KeyVaultKeySecretViewModel(subscription, item))]
                : Array.Empty<object>();
            var secrets = keyVault?.Secrets is not null
                ? [.. keyVault.Secrets.Select(item => KeyVaultKeySecretViewModel(subscription, item))]
                : Array.Empty<object>();
            // Certificates are read with the vault URI; a vault that was not found has a null URI
            // and yields an empty list.
            var certificates = GetCertificateProperties(subscription, keyVaultUri, cancellationToken)
                .Select(item => KeyVaultCertificateViewModel(subscription, item))
                .ToArray();
            var tags = FormatTags(keyVault?.Tags);

            // ResourceId, Status and the missing, not-found and trigger flags are constants here;
            // only names, URI, subscription data, location, tags, items and thresholds vary.
            // Thresholds repeats the three flat threshold values as a nested object.
            return Task.FromResult<object>(new
            {
                ResourceName = resourceName,
                ResourceType = "Key Vault",
                PortalLink = _portalLinkService.GetResourcePortalUrl(applicationName) ?? string.Empty,
                Icon = "fa-vault",
                IconColor = string.Empty,
                KeyVaultUri = keyVaultUri?.ToString() ?? string.Empty,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = resourceGroupName,
                Location = GetLocationDisplayName(subscription, keyVault?.Location),
                ResourceId = string.Empty,
                Status = string.Empty,
                SubscriptionMissing = false,
                ResourceGroupNameMissing = 0,
                ResourceGroupMissing = false,
                ResourceCategory = string.Empty,
                AccessDeniedOrNotFound = false,
                ResourceNotFound = false,
                TriggerManualCheckEnabled = false,
                RetriggerEnabled = false,
                LaFormLink = string.Empty,
                PortalLinkText = string.Empty,
                Tags = tags,
                Keys = keys,
                Secrets = secrets,
                Certificates = certificates,
                ThresholdsUseDefaults = thresholdsMissing,
                WarningDaysThreshold = warningDaysThreshold,
                ErrorDaysThreshold = errorDaysThreshold,
                ThresholdDescription = description,
                Thresholds = new
                {
                    Description = description,
                    WarningDaysThreshold = warningDaysThreshold,
                    ErrorDaysThreshold = errorDaysThreshold
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Key Vault details view model for {ResourceName}", resourceName);
            // Bare throw keeps the original stack trace for the caller.
            throw;
        }
    }

    /// <summary>
    /// Same lookups and item shaping as the details model; the returned object leaves out Tags, the
    /// trigger, form-link and link-text fields, and the resource-group, category and access-denied
    /// flags.
    /// </summary>
    public Task<object> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting Key Vault edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        try
        {
            AgentHelper.SplitApplicationName(applicationName, out var environment, out _, out var resourceGroupName);

            var subscription = AgentHelper.GetSubscription(resourceGroupName, _settings);
            var keyVaultSettings = subscription?.KeyVault;
            var thresholdsMissing = keyVaultSettings is null;
            var warningDaysThreshold = keyVaultSettings?.WarningLimit ?? 14;
            var errorDaysThreshold = keyVaultSettings?.ErrorLimit ?? 7;
            var description = keyVaultSettings?.Description ?? string.Empty;

            var keyVault = GetKeyVault(subscription, resourceName, environment, cancellationToken);
            var keyVaultUri = keyVault?.KeyVaultUrl;
            var keys = keyVault?.Keys is not null
                ? [.. keyVault.Keys.Select(item => KeyVaultKeySecretViewModel(subscription, item))]
                : Array.Empty<object>();
            var secrets = keyVault?.Secrets is not null
                ? [.. keyVault.Secrets.Select(item => KeyVaultKeySecretViewModel(subscription, item))]
                : Array.Empty<object>();
            var certificates = GetCertificateProperties(subscription, keyVaultUri, cancellationToken)
                .Select(item => KeyVaultCertificateViewModel(subscription, item))
                .ToArray();
            var tags = FormatTags(keyVault?.Tags);

            return Task.FromResult<object>(new
            {
                ResourceName = resourceName,
                ResourceType = "Key Vault",
                PortalLink = _portalLinkService.GetResourcePortalUrl(applicationName) ?? string.Empty,
                Icon = "fa-vault",
                IconColor = string.Empty,
                KeyVaultUri = keyVaultUri?.ToString() ?? string.Empty,
                SubscriptionId = subscription?.SubscriptionId ?? string.Empty,
                SubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                TenantId = subscription?.TenantId ?? string.Empty,
                ResourceGroupName = resourceGroupName,
                Location = GetLocationDisplayName(subscription, keyVault?.Location),
                ResourceId = string.Empty,
                Status = string.Empty,
                SubscriptionMissing = false,
                ResourceNotFound = false,
                Keys = keys,
                Secrets = secrets,
                Certificates = certificates,
                ThresholdsUseDefaults = thresholdsMissing,
                WarningDaysThreshold = warningDaysThreshold,
                ErrorDaysThreshold = errorDaysThreshold,
                ThresholdDescription = description,
                Thresholds = new
                {
                    Description = description,
                    WarningDaysThreshold = warningDaysThreshold,
                    ErrorDaysThreshold = errorDaysThreshold
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Key Vault edit view model for {ResourceName}", resourceName);
            throw;
        }
    }
    /// <summary>
    /// Validation returns the first failure found, in order: names, non-negative limits, then error
    /// not above warning. Settings are only touched after all checks pass, and any failure while
    /// saving comes back as a failed result, not an exception.
    /// </summary>
    public Task<KeyVaultEditResult> EditThresholdsAsync(
        string vaultName,
        string subscriptionId,
        string resourceGroupName,
        int warningDaysThreshold,
        int errorDaysThreshold,
        string? description = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Editing thresholds for Key Vault '{VaultName}' (subscription: {SubscriptionId}, resource group: {ResourceGroup}, warning: {WarningDays}, error: {ErrorDays})",
            vaultName, subscriptionId, resourceGroupName, warningDaysThreshold, errorDaysThreshold);

        if (string.IsNullOrWhiteSpace(vaultName))
        {
            return Task.FromResult(KeyVaultEditResult.Failed(
                vaultName ?? string.Empty,
                "Vault name is required",
                "The vaultName parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(KeyVaultEditResult.Failed(
                vaultName,
                "Subscription ID is required",
                "The subscriptionId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return Task.FromResult(KeyVaultEditResult.Failed(
                vaultName,
                "Resource group name is required",
                "The resourceGroupName parameter cannot be null or empty."));
        }

        // Zero is accepted for either limit; only negatives are rejected.
        if (warningDaysThreshold < 0)
        {
            return Task.FromResult(KeyVaultEditResult.Failed(
                vaultName,
                "Warning threshold must be non-negative",
                "The warningDaysThreshold parameter must be 0 or greater."));
        }

        if (errorDaysThreshold < 0)
        {
            return Task.FromResult(KeyVaultEditResult.Failed(
                vaultName,
                "Error threshold must be non-negative",
                "The errorDaysThreshold parameter must be 0 or greater."));
        }

        // Warning 14 with error 7 passes, equal values such as 7 and 7 pass, but warning 5 with
        // error 7 fails here.
        if (errorDaysThreshold > warningDaysThreshold)
        {
            return Task.FromResult(KeyVaultEditResult.Failed(
                vaultName,
                "Error threshold must not exceed warning threshold",
                "The errorDaysThreshold must be less than or equal to warningDaysThreshold."));
        }

        try
        {
            // The whole current settings object is what gets saved below, not just the one
            // subscription entry.
            var settings = _settings.CurrentValue;
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);
            // An unknown subscription id ends the edit before anything is changed or saved.
            if (subscription is null)
            {
                return Task.FromResult(KeyVaultEditResult.Failed(
                    vaultName,
                    $"No subscription found for subscription '{subscriptionId}'"));
            }

            // The KeyVault section is created on the first edit, so a subscription relying on the
            // 14/7 fallbacks gets explicit values from now on.
            subscription.KeyVault ??= new KeyVaultConfiguration();
            subscription.KeyVault.WarningLimit = warningDaysThreshold;
            subscription.KeyVault.ErrorLimit = errorDaysThreshold;
            // A null description keeps the existing text, while an empty string clears it.
            if (description is not null)
            {
                subscription.KeyVault.Description = description;
            }

            // Waits synchronously for the save; any exception from it is caught below and returned
            // as a failed result carrying the exception message.
            _saveProtectedSettingsService.SaveAsync(settings).GetAwaiter().GetResult();

            // The success result echoes the limits that were written.
            return Task.FromResult(KeyVaultEditResult.Succeeded(
                vaultName,
                $"Thresholds saved for Key Vault '{vaultName}'",
                warningDaysThreshold,
                errorDaysThreshold));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error editing thresholds for Key Vault '{VaultName}'", vaultName);
            return Task.FromResult(KeyVaultEditResult.Failed(
                vaultName,
                $"Failed to save thresholds for Key Vault '{vaultName}'",
                ex.Message));
        }
    }
    private SubscriptionSettings? FindSubscription(string subscriptionId)
    {
        return AgentHelper.GetSubscriptionById(subscriptionId, _settings);
    }

    /// <summary>
    /// Returns null without contacting Azure when the subscription or group name is missing.
    /// Otherwise lists the vaults in the group, takes the first whose name matches
    /// case-insensitively, then loads its keys and secrets from its URL. Non-cancellation failures
    /// are logged and become null; cancellation propagates.
    /// </summary>
    private KeyVaultResourceDto? GetKeyVault(
        SubscriptionSettings? subscription,
        string resourceName,
        string resourceGroupName,
        CancellationToken cancellationToken)
    {
        if (subscription is null || string.IsNullOrWhiteSpace(resourceGroupName))
        {
            return null;
        }

        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            var connection = _connectionFactory.CreateForSubscription(subscription);
            // KeyVaultManager takes the concrete AzureApiConnection, so a factory result of
            // another type throws InvalidCastException, which the catch below turns into null.
            var manager = new KeyVaultManager((AzureApiConnection)connection);
            // Matching ignores case, so "MyVault" finds "myvault"; if several match, the first
            // listed wins.
            var keyVault = manager.GetKeyVaults(subscription.SubscriptionId, resourceGroupName, false)
                .FirstOrDefault(vault => string.Equals(vault.Name, resourceName, StringComparison.OrdinalIgnoreCase));

            // A vault without a URL is returned with whatever Keys and Secrets the manager gave
            // it.
            if (keyVault?.KeyVaultUrl is not null)
            {
                // Keys and secrets fail independently: each helper returns an empty list on error,
                // so a failure reading secrets still leaves the keys shown.
                keyVault.Keys = GetKeys(manager, keyVault.KeyVaultUrl);
                keyVault.Secrets = GetSecrets(manager, keyVault.KeyVaultUrl);
            }

            return keyVault;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(
                ex,
                "Failed to get Key Vault '{ResourceName}' in resource group '{ResourceGroupName}'",
                resourceName,
                resourceGroupName);
            return null;
        }
    }

    /// <summary>
    /// This catch has no cancellation filter, so any exception from the manager becomes an empty
    /// list after a warning.
    /// </summary>
    private List<KeyVaultKeyDto> GetKeys(KeyVaultManager manager, Uri keyVaultUrl)
    {
        try
        {
            return manager.GetKeys(keyVaultUrl);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get keys for Key Vault '{KeyVaultUrl}'", keyVaultUrl);
            return new List<KeyVaultKeyDto>();
        }
    }

    /// <summary>
    /// Mirrors GetKeys: any exception from the manager is logged and replaced by an empty list.
    /// </summary>
    private List<KeyVaultSecretDto> GetSecrets(KeyVaultManager manager, Uri keyVaultUrl)
    {
        try
        {
            return manager.GetSecrets(keyVaultUrl);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get secrets for Key Vault '{KeyVaultUrl}'", keyVaultUrl);
            return new List<KeyVaultSecretDto>();
        }
    }

    /// <summary>
    /// Builds its own CertificateClient from the subscription's tenant id, client id and client
    /// secret rather than using the connection factory. Returns an empty list for missing input or
    /// any non-cancellation failure, and checks the token before each certificate is added.
    /// </summary>
    private List<CertificateProperties> GetCertificateProperties(
        SubscriptionSettings? subscription,
        Uri? keyVaultUrl,
        CancellationToken cancellationToken)
    {
        if (subscription is null || keyVaultUrl is null)
        {
            return new List<CertificateProperties>();
        }

        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            var credential = AzureCredentialHelper.CreateCredential(
                subscription.TenantId,
                subscription.ClientId,
                subscription.ClientSecret);
            var client = new CertificateClient(keyVaultUrl, credential);

            var results = new List<CertificateProperties>();
            // The Azure SDK pageable fetches pages lazily while it is enumerated, so request
            // failures surface inside this loop and reach the catch below.
            foreach (var certificate in client.GetPropertiesOfCertificates(cancellationToken: cancellationToken))
            {
                cancellationToken.ThrowIfCancellationRequested();
                results.Add(certificate);
            }

            return results;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Failed to get certificates for Key Vault '{KeyVaultUrl}'", keyVaultUrl);
            return new List<CertificateProperties>();
        }
    }

    /// <summary>
    /// Projects Name, ExpiresOn, CreatedOn and Id unchanged and adds an HTML Status computed from
    /// the subscription's thresholds.
    /// </summary>
    private static object KeyVaultKeySecretViewModel(SubscriptionSettings? subscription, KeyVaultKeySecretBase item)
    {
        return new
        {
            item.Name,
            item.ExpiresOn,
            item.CreatedOn,
            item.Id,
            Status = GetExpiryStatus(subscription, item.ExpiresOn)
        };
    }

    /// <summary>
    /// Produces the same property names as the key and secret projection, taken from the SDK's
    /// CertificateProperties.
    /// </summary>
    private static object KeyVaultCertificateViewModel(SubscriptionSettings? subscription, CertificateProperties item)
    {
        return new
        {
            item.Name,
            item.ExpiresOn,
            item.CreatedOn,
            item.Id,
            Status = GetExpiryStatus(subscription, item.ExpiresOn)
        };
    }

    /// <summary>
    /// Checks from most to least severe and returns the first match as HTML. With defaults 14 and 7
    /// and today as day 0: expiry on day -1 gives Expired, day 5 Expires very soon, day 10 Expires
    /// soon, day 20 OK. Items with no expiry date are always OK.
    /// </summary>
    private static string GetExpiryStatus(SubscriptionSettings? subscription, DateTimeOffset? expiresOn)
    {
        var warningDays = subscription?.KeyVault?.WarningLimit ?? 14;
        var errorDays = subscription?.KeyVault?.ErrorLimit ?? 7;

        if (expiresOn.HasValue && DateTimeOffset.UtcNow > expiresOn.Value)
        {
            return "<span class='text-danger'><i class='far fa-fw fa-exclamation-triangle'></i> Expired</span>";
        }

        // Comparisons are strict, so an expiry exactly errorDays ahead is not very soon and falls
        // through to the warning check.
        if (expiresOn.HasValue && DateTimeOffset.UtcNow.AddDays(errorDays) > expiresOn.Value)
        {
            return "<span class='text-danger'><i class='far fa-fw fa-exclamation-triangle'></i> Expires very soon</span>";
        }

        if (expiresOn.HasValue && DateTimeOffset.UtcNow.AddDays(warningDays) > expiresOn.Value)
        {
            return "<span class='text-warning'><i class='far fa-fw fa-exclamation-triangle'></i> Expires soon</span>";
        }

        return "<span class='text-success'><i class='far fa-fw fa-circle-check'></i> OK</span>";
    }

    /// <summary>
    /// Null or empty tags give an empty array; otherwise key/value pairs are sorted by key in
    /// descending order with the default string comparer, so keys env, app, owner come out owner,
    /// env, app.
    /// </summary>
    private object[] FormatTags(IDictionary<string, string>? tags)
    {
        if (tags is null || tags.Count == 0)
        {
            return Array.Empty<object>();
        }

        return [.. tags
            .OrderByDescending(tag => tag.Key)
            .Select(tag => new
            {
                Key = tag.Key,
                Value = tag.Value
            })];
    }

    /// <summary>
    /// A null subscription or a blank location returns the raw value, with null turned into an
    /// empty string; otherwise AzureLocationHelper resolves the display name with this service's
    /// factory and logger.
    /// </summary>
    private string GetLocationDisplayName(SubscriptionSettings? subscription, string? location)
    {
        if (subscription is null || string.IsNullOrWhiteSpace(location))
        {
            return location ?? string.Empty;
        }

        return AzureLocationHelper.GetLocationDisplayName(_connectionFactory, _logger, subscription, location);
    }

}
