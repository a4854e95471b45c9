// Stand-in for Azure.Provisioning (Authorization, Roles, Resources): role assignments, user-assigned identities, deployment scripts.
using Azure.Provisioning.Primitives;

namespace Azure.Provisioning.Roles
{
    public sealed class UserAssignedIdentity : ProvisionableResource
    {
        public UserAssignedIdentity(string bicepIdentifier)
            : base(bicepIdentifier, "Microsoft.ManagedIdentity/userAssignedIdentities", "2023-01-31")
        {
            PrincipalId = Reference("properties.principalId");
        }

        public BicepValue<string> Location { get; set; } = BicepFunction.GetResourceGroupLocation();

        [BicepOutput]
        public BicepValue<string> PrincipalId { get; }
    }
}

namespace Azure.Provisioning.Authorization
{
    /// <summary>
    /// Only ServicePrincipal exists in this stub, while the library's enum also has other principal
    /// types such as User and Group.
    /// </summary>
    public enum RoleManagementPrincipalType { ServicePrincipal }

    public sealed class RoleAssignment(string bicepIdentifier)
        : ProvisionableResource(bicepIdentifier, "Microsoft.Authorization/roleAssignments", "2022-04-01")
    {
        public BicepValue<string> Scope { get; set; } = new();
        public BicepValue<string> PrincipalId { get; set; } = new();
        public BicepValue<RoleManagementPrincipalType> PrincipalType { get; set; } = new();
        public BicepValue<string> RoleDefinitionId { get; set; } = new();
    }
}

namespace Azure.Provisioning.Resources
{
    /// <summary>
    /// SystemAssigned and its combination with UserAssigned are missing here, though the library's
    /// enum has them.
    /// </summary>
    public enum ManagedServiceIdentityType { None, UserAssigned }

    public sealed class ManagedServiceIdentity : ProvisionableConstruct
    {
        [BicepName("type")]
        public BicepValue<ManagedServiceIdentityType> ManagedServiceIdentityType { get; set; } = new();
        public BicepDictionary<UserAssignedIdentityDetails> UserAssignedIdentities { get; } = new();
    }

    public sealed class UserAssignedIdentityDetails : ProvisionableConstruct
    {
    }

    public enum ArmDeploymentScriptManagedIdentityType { UserAssigned }

    public sealed class ArmDeploymentScriptManagedIdentity : ProvisionableConstruct
    {
        [BicepName("type")]
        public BicepValue<ArmDeploymentScriptManagedIdentityType> IdentityType { get; set; } = new();
        public BicepDictionary<UserAssignedIdentityDetails> UserAssignedIdentities { get; } = new();
    }

    /// <summary>
    /// Only OnSuccess is defined in this stub, while the library also offers Always and
    /// OnExpiration.
    /// </summary>
    public enum ScriptCleanupOptions { OnSuccess }

    public sealed class ScriptEnvironmentVariable : ProvisionableConstruct
    {
        public BicepValue<string> Name { get; set; } = new();
        public BicepValue<string> Value { get; set; } = new();
    }

    /// <summary>A deployment script run by the Azure CLI.</summary>
    public sealed class AzureCliScript(string bicepIdentifier)
        : ProvisionableResource(bicepIdentifier, "Microsoft.Resources/deploymentScripts", "2023-08-01")
    {
        public BicepValue<string> Kind { get; } = "AzureCLI";
        public BicepValue<string> Location { get; set; } = BicepFunction.GetResourceGroupLocation();
        public ArmDeploymentScriptManagedIdentity? Identity { get; set; }
        public BicepValue<string> AzCliVersion { get; set; } = new();
        public BicepValue<string> ForceUpdateTag { get; set; } = new();
        public BicepValue<TimeSpan> Timeout { get; set; } = new();
        public BicepValue<TimeSpan> RetentionInterval { get; set; } = new();
        public BicepValue<ScriptCleanupOptions> CleanupPreference { get; set; } = new();
        public BicepList<ScriptEnvironmentVariable> EnvironmentVariables { get; } = new();
        public BicepValue<string> ScriptContent { get; set; } = new();
    }
}
