// Stand-in for Aspire.Hosting.Azure.AppContainers: the Container Apps environment module (registry, identity, managed environment).
using Aspire.Hosting.ApplicationModel;
using Aspire.Hosting.Azure;
using Azure.Provisioning;
using Azure.Provisioning.AppContainers;
using Azure.Provisioning.Authorization;
using Azure.Provisioning.ContainerRegistry;
using Azure.Provisioning.Expressions;
using Azure.Provisioning.Primitives;
using Azure.Provisioning.Roles;

namespace Aspire.Hosting.Azure.AppContainers;

public sealed class AzureContainerAppEnvironmentResource : AzureProvisioningResource, IComputeEnvironmentResource
{
    private const string AcrPullRoleDefinitionId = "7f951dda-4ed3-4680-a7ca-43fe172d538d";
    private const string AcrPushRoleDefinitionId = "8311e382-0749-4cb8-b61a-304f252e45ec";

    public AzureContainerAppEnvironmentResource(string name) : base(name, _ => { })
    {
        ConfigureInfrastructure = Configure;
    }

    /// <summary>
    /// Only four outputs are declared here. Aspire's own module also outputs values such as the
    /// registry's name and the environment's name.
    /// </summary>
    public BicepOutputReference ContainerAppEnvironmentId => new("AZURE_CONTAINER_APPS_ENVIRONMENT_ID", this);
    public BicepOutputReference ContainerAppDomain => new("AZURE_CONTAINER_APPS_ENVIRONMENT_DEFAULT_DOMAIN", this);
    public BicepOutputReference ContainerRegistryUrl => new("AZURE_CONTAINER_REGISTRY_ENDPOINT", this);
    public BicepOutputReference ContainerRegistryManagedIdentityId => new("AZURE_CONTAINER_REGISTRY_MANAGED_IDENTITY_ID", this);

    /// <summary>An app's host inside the environment: <c>{app}.{environment domain}</c>.</summary>
    public ReferenceExpression GetHostAddressExpression(EndpointReference endpointReference) =>
        ReferenceExpression.Create($"{endpointReference.Resource.Name.ToLowerInvariant()}.{ContainerAppDomain}");

    private void Configure(AzureResourceInfrastructure infrastructure)
    {
        var userPrincipalId = new ProvisioningParameter(KnownParameters.UserPrincipalId, typeof(string));
        infrastructure.Add(userPrincipalId);
        Parameters[KnownParameters.UserPrincipalId] = string.Empty;

        var identity = new UserAssignedIdentity($"{Name}_mi") { Name = BicepFunction.Interpolate($"{Name}-mi") };
        var registry = new ContainerRegistryService($"{Name}_acr")
        {
            Name = BicepFunction.Interpolate($"acr{BicepFunction.GetUniqueString(BicepFunction.GetResourceGroupId())}")
        };
        var pull = new RoleAssignment($"{Name}_acr_pull")
        {
            Name = BicepFunction.CreateGuid(registry.Id, identity.Id, AcrPullRoleDefinitionId),
            Scope = new IdentifierExpression(registry.BicepIdentifier),
            PrincipalId = identity.PrincipalId,
            PrincipalType = RoleManagementPrincipalType.ServicePrincipal,
            RoleDefinitionId = BicepFunction.GetSubscriptionResourceId("Microsoft.Authorization/roleDefinitions", AcrPullRoleDefinitionId),
        };
        var push = new RoleAssignment($"{Name}_acr_push")
        {
            Name = BicepFunction.CreateGuid(registry.Id, userPrincipalId, AcrPushRoleDefinitionId),
            Scope = new IdentifierExpression(registry.BicepIdentifier),
            PrincipalId = userPrincipalId,
            RoleDefinitionId = BicepFunction.GetSubscriptionResourceId("Microsoft.Authorization/roleDefinitions", AcrPushRoleDefinitionId),
        };
        // The managed environment gets only a name here. Aspire's own module also provisions a Log
        // Analytics workspace and sends the environment's logs to it.
        var environment = new ContainerAppManagedEnvironment(Name) { Name = BicepFunction.Interpolate($"{Name}-{BicepFunction.GetUniqueString(BicepFunction.GetResourceGroupId())}") };
        foreach (var construct in new Provisionable[] { identity, registry, pull, push, environment })
        {
            infrastructure.Add(construct);
        }

        infrastructure.Add(new ProvisioningOutput(ContainerRegistryUrl.Name, typeof(string)) { Value = registry.LoginServer });
        infrastructure.Add(new ProvisioningOutput(ContainerRegistryManagedIdentityId.Name, typeof(string)) { Value = identity.Id });
        infrastructure.Add(new ProvisioningOutput(ContainerAppEnvironmentId.Name, typeof(string)) { Value = environment.Id });
        infrastructure.Add(new ProvisioningOutput(ContainerAppDomain.Name, typeof(string)) { Value = environment.DefaultDomain });
    }
}
