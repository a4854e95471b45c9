// Stand-in for Azure.ResourceManager.KeyVault (not served): GetKeyVaults on a resource group, through the generic resources API.
using System.Text.Json;

using Azure.Core;
using Azure.ResourceManager.Resources;

namespace Azure.ResourceManager.KeyVault;

public static class KeyVaultExtensions
{
    /// <summary>
    /// Lists the group's Microsoft.KeyVault/vaults; each is read again, since a listed resource has no properties.
    /// </summary>
    public static IEnumerable<KeyVaultResource> GetKeyVaults(this ResourceGroupResource resourceGroup) =>
        resourceGroup.GetGenericResources("resourceType eq 'Microsoft.KeyVault/vaults'")
            .Select(resource => new KeyVaultResource(new KeyVaultData(resource.Get().Value.Data)));
}

public class KeyVaultResource
{
    public KeyVaultResource(KeyVaultData data) => Data = data;

    public KeyVaultData Data { get; }
}

public class KeyVaultData
{
    public KeyVaultData(GenericResourceData data)
    {
        Name = data.Name;
        Location = data.Location;
        Tags = data.Tags;
        using var properties = JsonDocument.Parse(data.Properties.ToMemory());
        Properties = new KeyVaultProperties(new Uri(properties.RootElement.GetProperty("vaultUri").GetString()));
    }

    public string Name { get; }
    public AzureLocation Location { get; }
    public IDictionary<string, string> Tags { get; }
    public KeyVaultProperties Properties { get; }
}

public class KeyVaultProperties
{
    public KeyVaultProperties(Uri vaultUri) => VaultUri = vaultUri;

    public Uri VaultUri { get; }
}
