// Stand-in for Azure.Provisioning.ContainerRegistry: an Azure Container Registry as a Bicep resource.
using Azure.Provisioning.Primitives;

namespace Azure.Provisioning.ContainerRegistry;

public sealed class ContainerRegistryService : ProvisionableResource
{
    public ContainerRegistryService(string bicepIdentifier)
        : base(bicepIdentifier, "Microsoft.ContainerRegistry/registries", "2023-07-01")
    {
        LoginServer = Reference("properties.loginServer");
    }

    public BicepValue<string> Location { get; set; } = BicepFunction.GetResourceGroupLocation();
    public ContainerRegistrySku Sku { get; } = new();

    [BicepOutput]
    public BicepValue<string> LoginServer { get; }
}

public sealed class ContainerRegistrySku : ProvisionableConstruct
{
    /// <summary>
    /// The SKU name defaults to Basic in this stub; in the library the SKU name is unset until it
    /// is assigned.
    /// </summary>
    public BicepValue<string> Name { get; set; } = "Basic";
}
