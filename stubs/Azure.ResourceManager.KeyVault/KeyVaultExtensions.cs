// Stand-in for Azure.ResourceManager.KeyVault (not served): GetKeyVaults on a resource group, through the generic resources API; GetKeyVaultsAsync on a subscription, through Azure Resource Manager's vault list.
using System.Text.Json;

using Azure.Core;
using Azure.ResourceManager.Models;
using Azure.ResourceManager.Resources;
using Azure.ResourceManager.StandIn;

namespace Azure.ResourceManager.KeyVault;

public static class KeyVaultExtensions
{
    /// <summary>
    /// Lists the group's Microsoft.KeyVault/vaults; each is read again, since a listed resource has no properties.
    /// </summary>
    public static IEnumerable<KeyVaultResource> GetKeyVaults(this ResourceGroupResource resourceGroup) =>
        resourceGroup.GetGenericResources("resourceType eq 'Microsoft.KeyVault/vaults'")
            .Select(resource => new KeyVaultResource(new KeyVaultData(resource.Get().Value.Data)));

    /// <summary>The subscription's Microsoft.KeyVault/vaults, page after page.</summary>
    public static async IAsyncEnumerable<KeyVaultResource> GetKeyVaultsAsync(this SubscriptionResource subscription, int? top = null, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // top is never sent, so the full list is read in this stub, unlike the Azure SDK, which
        // passes it to the service as $top.
        await foreach (var item in ArmRest.For(subscription).ListAsync($"{subscription.Id}/providers/Microsoft.KeyVault/vaults", "2023-07-01", cancellationToken).ConfigureAwait(false))
        {
            yield return new KeyVaultResource(new KeyVaultData(item));
        }
    }
}

/// <summary>
/// Unlike the Azure SDK's KeyVaultResource, this one is not an ArmResource and holds no ArmClient,
/// so it offers no further calls.
/// </summary>
public class KeyVaultResource
{
    public KeyVaultResource(KeyVaultData data) => Data = data;

    public KeyVaultData Data { get; }

    public ResourceIdentifier Id => Data.Id;
}

public class KeyVaultData
{
    public KeyVaultData(GenericResourceData data)
    {
        Id = data.Id;
        Name = data.Name;
        Location = data.Location;
        Tags = data.Tags;
        using var properties = JsonDocument.Parse(data.Properties.ToMemory());
        Properties = new KeyVaultProperties(new Uri(properties.RootElement.GetProperty("vaultUri").GetString()));
    }

    internal KeyVaultData(JsonElement json)
    {
        Id = json.Id();
        Name = json.Str("name") ?? string.Empty;
        Location = new AzureLocation(json.Str("location") ?? string.Empty);
        Tags = json.Get("tags") is { ValueKind: JsonValueKind.Object } tags
            ? tags.EnumerateObject().ToDictionary(tag => tag.Name, tag => tag.Value.GetString() ?? string.Empty)
            : new Dictionary<string, string>();
        var properties = json.Get("properties") ?? default;
        Properties = new KeyVaultProperties(properties.Str("vaultUri") is { Length: > 0 } uri ? new Uri(uri) : null!)
        {
            Sku = properties.Str("sku.name") is { } sku ? new KeyVaultSku(new KeyVaultSkuName(sku)) : null,
            TenantId = Guid.TryParse(properties.Str("tenantId"), out var tenantId) ? tenantId : Guid.Empty,
            EnableSoftDelete = properties.Bool("enableSoftDelete"),
            SoftDeleteRetentionInDays = properties.Int("softDeleteRetentionInDays"),
            EnablePurgeProtection = properties.Bool("enablePurgeProtection"),
            EnableRbacAuthorization = properties.Bool("enableRbacAuthorization"),
            EnabledForDeployment = properties.Bool("enabledForDeployment"),
            EnabledForDiskEncryption = properties.Bool("enabledForDiskEncryption"),
            EnabledForTemplateDeployment = properties.Bool("enabledForTemplateDeployment"),
            PublicNetworkAccess = properties.Str("publicNetworkAccess"),
        };
        SystemData = json.Get("systemData") is { } system
            ? System.ClientModel.Primitives.ModelReaderWriter.Read<SystemData>(BinaryData.FromString(system.GetRawText()))
            : null;
    }

    public ResourceIdentifier Id { get; }
    public string Name { get; }
    public AzureLocation Location { get; }
    public IDictionary<string, string> Tags { get; }
    public KeyVaultProperties Properties { get; }
    public SystemData? SystemData { get; }
}

public class KeyVaultProperties
{
    public KeyVaultProperties(Uri vaultUri) => VaultUri = vaultUri;

    public Uri VaultUri { get; }
    public KeyVaultSku? Sku { get; set; }
    public Guid TenantId { get; set; }
    public bool? EnableSoftDelete { get; set; }
    public int? SoftDeleteRetentionInDays { get; set; }
    public bool? EnablePurgeProtection { get; set; }
    public bool? EnableRbacAuthorization { get; set; }
    public bool? EnabledForDeployment { get; set; }
    public bool? EnabledForDiskEncryption { get; set; }
    public bool? EnabledForTemplateDeployment { get; set; }
    public string? PublicNetworkAccess { get; set; }
}

public class KeyVaultSku
{
    public KeyVaultSku(KeyVaultSkuName name) => Name = name;

    public KeyVaultSkuName Name { get; }
}

public readonly struct KeyVaultSkuName
{
    private readonly string _value;

    public KeyVaultSkuName(string value) => _value = value;

    public override string ToString() => _value;
}
