using Azure.Data.Tables;
using Azure.Identity;
using Azure.ResourceManager;
using Azure.ResourceManager.KeyVault;
using Azure.ResourceManager.Resources;
using Azure.Security.KeyVault.Keys;
using Azure.Security.KeyVault.Secrets;
using Flurl;
using Flurl.Http;
using Microsoft.Graph;
using Newtonsoft.Json;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Models.KeyVault;
using Gallerel.Libraries.Common.Generic;
using static Gallerel.Libraries.Azure.Connections.State;

namespace Gallerel.Libraries.Azure.Managers;
public class KeyVaultManager : _BaseManager
{
    public KeyVaultManager(AzureApiConnection azureApiConnection): base(azureApiConnection) 
    {
        _azureApiConnection = azureApiConnection;
    }

    /// <summary>
    /// Get Secrets returned as a list of KeyVaultSecretDto
    /// </summary>
    /// <param name="keyVaultUrl"></param>
    /// <returns></returns>
    public List<KeyVaultSecretDto> GetSecrets(string keyVaultUrl)
    {
        return GetSecrets(new Uri(keyVaultUrl));
    }

    /// <summary>
    /// Get Secrets returned as a list of KeyVaultSecretDto
    /// </summary>
    /// <param name="keyVaultUrl"></param>
    /// <returns></returns>
    public List<KeyVaultSecretDto> GetSecrets(Uri keyVaultUrl)
    {
        // A new client and credential are built on every call, from the tenant, client id and
        // secret held by the connection.
        var client = new SecretClient(keyVaultUrl,
                    new ClientSecretCredential(_azureApiConnection.TenantId, _azureApiConnection.ClientId, _azureApiConnection.ClientSecret));

        //List all secrets
		var metaInfo = new List<KeyVaultSecretDto>();

		// Only properties are listed, never secret values. Managed secrets are left out of the
		// result, and the empty catch silently drops any item that throws while being mapped.
		foreach (var key in client.GetPropertiesOfSecrets())
        {
            try
            {
                // Skip managed secrets (e.g., AppService--AzureStorageAccountConnectionString-KVSecretEt-...)
                if (key.Managed)
                    continue;

                metaInfo.Add(new KeyVaultSecretDto 
                { 
                    Id = key.Id,
                    VaultUri = key.VaultUri,
                    Name = key.Name,
                    Version = key.Version,
                    ContentType = key.ContentType,
                    Managed = key.Managed,
                    KeyId = key.KeyId,
                    Enabled = key.Enabled,
                    NotBefore = key.NotBefore,
                    ExpiresOn = key.ExpiresOn, 
                    CreatedOn = key.CreatedOn, 
                    UpdatedOn = key.UpdatedOn, 
                    RecoverableDays = key.RecoverableDays, 
                    RecoveryLevel = key.RecoveryLevel
                });
            }
            catch 
            {
                // Skip secrets that cannot be retrieved
            }
        }

        return metaInfo;
    }

    /// <summary>
    /// Get Keys returned as a list of KeyVaultKeyDto
    /// </summary>
    /// <param name="keyVaultUrl"></param>
    /// <returns></returns>
    public List<KeyVaultKeyDto> GetKeys(string keyVaultUrl)
    {
        return GetKeys(new Uri(keyVaultUrl));
    }

    /// <summary>
    /// Get Keys returned as a list of KeyVaultKeyDto
    /// </summary>
    /// <param name="keyVaultUrl"></param>
    /// <returns></returns>
    public List<KeyVaultKeyDto> GetKeys(Uri keyVaultUrl)
    {
        var client = new KeyClient(keyVaultUrl,
                    new ClientSecretCredential(_azureApiConnection.TenantId, _azureApiConnection.ClientId, _azureApiConnection.ClientSecret));

        //List all keys
        var properties = new List<KeyVaultKeyDto>();

        // Only key properties are listed here. Managed keys are skipped, and items that throw
        // while being mapped are dropped without notice.
        foreach (var properyitem in client.GetPropertiesOfKeys())
        {
            try
            {
                // Skip managed keys
                if (properyitem.Managed)
                    continue;

                properties.Add(new KeyVaultKeyDto 
                { 
                    Id = properyitem.Id,
                    VaultUri = properyitem.VaultUri,
                    Name = properyitem.Name,
                    Version = properyitem.Version,
                    Managed = properyitem.Managed,
                    Enabled = properyitem.Enabled,
                    NotBefore = properyitem.NotBefore,
                    ExpiresOn = properyitem.ExpiresOn,
                    CreatedOn = properyitem.CreatedOn,
                    UpdatedOn = properyitem.UpdatedOn,
                    RecoverableDays = properyitem.RecoverableDays,
                    RecoveryLevel = properyitem.RecoveryLevel,
                    Exportable = properyitem.Exportable
                });
            }
            catch
            {
                // Skip keys that cannot be retrieved
            }
        }

        return properties;
    }

    /// <summary>
    /// Get KeyVaults in Subscription
    /// </summary>
    /// <param name="subscriptionId">Id of Subscription</param>
    /// <param name="getKeysAndSecrets">Set to true if you want to get detailed information about Keys and Secrets</param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public List<KeyVaultResourceDto> GetKeyVaultsInSubscription(string subscriptionId, bool getKeysAndSecrets = false)
    {
        var keyVaults = new List<KeyVaultResourceDto>();

        var armClient = new ArmClient(new ClientSecretCredential(_azureApiConnection.TenantId, _azureApiConnection.ClientId, _azureApiConnection.ClientSecret));

        // Get Subscription
        var subscriptions = armClient.GetSubscriptions()?.ToList()
            ?? throw new Exception($"Subscriptions {subscriptionId} not found");

        // The subscription id is compared through the Compare helper, with true as its argument.
        // If no subscription matches, the method throws rather than returning an empty list.
        var subscription = subscriptions
            ?.FirstOrDefault(sub => sub.Data.SubscriptionId.Compare(subscriptionId, true))
            ?? throw new Exception($"Subscription {subscriptionId} not found");


        // Get all resource groups
        var resourceGroups = subscription.GetResourceGroups()?.ToList() ?? new List<ResourceGroupResource>();

        // A failure in one resource group or one vault is swallowed so the listing can continue.
        // This means the result can be partial without any signal to the caller.
        foreach (var resourceGroup in resourceGroups)
        {
            try
            {
                // Get all Key Vaults in the resource group
                var kvs = resourceGroup?.GetKeyVaults()?.ToList() ?? new List<KeyVaultResource>();

                foreach (var keyVault in kvs)
                {
                    try
                    {
                        keyVaults.Add(new KeyVaultResourceDto 
                        { 
                            Name = keyVault.Data.Name,
                            KeyVaultUrl = keyVault.Data.Properties.VaultUri,
                            ResourceGroupName = resourceGroup.Data.Name,
                            SubscriptionId = subscriptionId,
                            Keys = getKeysAndSecrets == true ? GetKeys(keyVault.Data.Properties.VaultUri): null,
                            Secrets = getKeysAndSecrets == true ? GetSecrets(keyVault.Data.Properties.VaultUri) : null,
                            Location = keyVault.Data.Location
                        });
                    }
                    catch
                    {
                        // Skip Key Vaults that cannot be retrieved
                    }
                }
            }
            catch 
            {
                // Skip resource groups that cannot be retrieved
            }
        }

        return keyVaults;
    }

    /// <summary>
    /// Get KeyVaults in ResourceGroup in Subscription
    /// </summary>
    /// <param name="subscriptionId">Id of Subscription</param>
    /// <param name="resourceGroupName">Name of ResourceGroup</param>
    /// <param name="getKeysAndSecrets">Set to true if you want to get detailed information about Keys and Secrets</param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public List<KeyVaultResourceDto> GetKeyVaults(string subscriptionId, string resourceGroupName, bool getKeysAndSecrets = false)
    {
        var keyVaults = new List<KeyVaultResourceDto>();

        // Create client
        var armClient = new ArmClient(new ClientSecretCredential(_azureApiConnection.TenantId, _azureApiConnection.ClientId, _azureApiConnection.ClientSecret));

        // Get Subscription
        var subscription = (armClient.GetSubscriptions()?.ToList() ?? new List<SubscriptionResource>())
            .FirstOrDefault(sub => (sub?.Data?.SubscriptionId).Compare(subscriptionId, true))
            ?? throw new Exception($"Subscription {subscriptionId} not found");

        // Get all resource groups
        var resourceGroups = subscription.GetResourceGroups()?.ToList() ?? new List<ResourceGroupResource>();

        // Get ResourceGroup
        var resourceGroup = resourceGroups?
            .FirstOrDefault(rg => (rg?.Data?.Name).Compare(resourceGroupName, true))
            ?? throw new Exception($"ResourceGroup {resourceGroupName} not found");

        // Get all Key Vaults in the resource group
        var kvs = resourceGroup.GetKeyVaults()?.ToList() ?? new List<KeyVaultResource>();

        foreach (var keyVault in kvs)
        {
            try
            {
                keyVaults.Add(new KeyVaultResourceDto
                {
                    Name = keyVault?.Data?.Name,
                    KeyVaultUrl = keyVault?.Data?.Properties.VaultUri,
                    ResourceGroupName = resourceGroup.Data.Name,
                    SubscriptionId = subscriptionId,
                    Keys = getKeysAndSecrets == true ? GetKeys(keyVault?.Data?.Properties.VaultUri) : null,
                    Secrets = getKeysAndSecrets == true ? GetSecrets(keyVault?.Data?.Properties.VaultUri) : null,
                    Tags = keyVault?.Data?.Tags is null ? null : new Dictionary<string, string>(keyVault.Data.Tags),
                    Location = keyVault.Data.Location
                });
            }
            catch{ }
        }

        return keyVaults;
    }
}
