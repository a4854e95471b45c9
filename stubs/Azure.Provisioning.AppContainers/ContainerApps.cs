// Stand-in for Azure.Provisioning.AppContainers: Container Apps, Jobs and their managed environment as Bicep resources.
using Azure.Provisioning.Primitives;
using Azure.Provisioning.Resources;

namespace Azure.Provisioning.AppContainers;

public sealed class ContainerAppManagedEnvironment : ProvisionableResource
{
    public ContainerAppManagedEnvironment(string bicepIdentifier)
        : base(bicepIdentifier, "Microsoft.App/managedEnvironments", "2024-03-01")
    {
        DefaultDomain = Reference("properties.defaultDomain");
    }

    public BicepValue<string> Location { get; set; } = BicepFunction.GetResourceGroupLocation();

    [BicepOutput]
    public BicepValue<string> DefaultDomain { get; }
}

public sealed class ContainerApp : ProvisionableResource
{
    public ContainerApp(string bicepIdentifier) : base(bicepIdentifier, "Microsoft.App/containerApps", "2024-03-01")
    {
        Configuration.Ingress.Fqdn = Reference("properties.configuration.ingress.fqdn");
    }

    public BicepValue<string> Location { get; set; } = BicepFunction.GetResourceGroupLocation();
    public ManagedServiceIdentity? Identity { get; set; }
    public BicepValue<string> EnvironmentId { get; set; } = new();
    public ContainerAppConfiguration Configuration { get; } = new();
    public ContainerAppTemplate Template { get; } = new();
}

public sealed class ContainerAppJob(string bicepIdentifier)
    : ProvisionableResource(bicepIdentifier, "Microsoft.App/jobs", "2024-03-01")
{
    public BicepValue<string> Location { get; set; } = BicepFunction.GetResourceGroupLocation();
    public ManagedServiceIdentity? Identity { get; set; }
    public BicepValue<string> EnvironmentId { get; set; } = new();
    public ContainerAppJobConfiguration Configuration { get; } = new();
    public ContainerAppJobTemplate Template { get; } = new();
}

public sealed class ContainerAppConfiguration : ProvisionableConstruct
{
    /// <summary>
    /// This is preset to Single here, so it is always emitted, while the library leaves it unset
    /// until it is assigned.
    /// </summary>
    public BicepValue<string> ActiveRevisionsMode { get; set; } = "Single";
    public ContainerAppIngressConfiguration Ingress { get; } = new();
    public BicepList<ContainerAppRegistryCredentials> Registries { get; } = new();
}

public sealed class ContainerAppJobConfiguration : ProvisionableConstruct
{
    /// <summary>
    /// This is preset to Manual here, while the library leaves the trigger type unset until it is
    /// assigned.
    /// </summary>
    public BicepValue<string> TriggerType { get; set; } = "Manual";
    public BicepValue<int> ReplicaTimeout { get; set; } = new();
    public BicepList<ContainerAppRegistryCredentials> Registries { get; } = new();
}

public sealed class ContainerAppIngressConfiguration : ProvisionableConstruct
{
    public BicepValue<bool> External { get; set; } = new();
    public BicepValue<int> TargetPort { get; set; } = new();

    [BicepOutput]
    public BicepValue<string> Fqdn { get; set; } = new();
}

public sealed class ContainerAppRegistryCredentials : ProvisionableConstruct
{
    public BicepValue<string> Server { get; set; } = new();
    public BicepValue<string> Identity { get; set; } = new();
}

public sealed class ContainerAppTemplate : ProvisionableConstruct
{
    public BicepValue<string> RevisionSuffix { get; set; } = new();
    public BicepList<ContainerAppContainer> Containers { get; } = new();
    public ContainerAppScale Scale { get; } = new();
}

public sealed class ContainerAppJobTemplate : ProvisionableConstruct
{
    public BicepList<ContainerAppContainer> Containers { get; } = new();
}

public sealed class ContainerAppScale : ProvisionableConstruct
{
    public BicepValue<int> MinReplicas { get; set; } = new();
    public BicepValue<int> MaxReplicas { get; set; } = new();
}

public sealed class ContainerAppContainer : ProvisionableConstruct
{
    public BicepValue<string> Name { get; set; } = new();
    public BicepValue<string> Image { get; set; } = new();
    public BicepList<string> Command { get; } = new();
    public BicepList<string> Args { get; } = new();
    public BicepList<ContainerAppEnvironmentVariable> Env { get; } = new();
    public BicepList<ContainerAppProbe> Probes { get; } = new();
}

public sealed class ContainerAppEnvironmentVariable : ProvisionableConstruct
{
    public BicepValue<string> Name { get; set; } = new();
    public BicepValue<string> Value { get; set; } = new();
}

public enum ContainerAppProbeType { Liveness, Readiness, Startup }

public sealed class ContainerAppProbe : ProvisionableConstruct
{
    [BicepName("type")]
    public BicepValue<ContainerAppProbeType> ProbeType { get; set; } = new();
    public ContainerAppHttpRequestInfo? HttpGet { get; set; }
    public BicepValue<int> FailureThreshold { get; set; } = new();
    public BicepValue<int> PeriodSeconds { get; set; } = new();
    public BicepValue<int> TimeoutSeconds { get; set; } = new();
}

public sealed class ContainerAppHttpRequestInfo : ProvisionableConstruct
{
    public BicepValue<string> Path { get; set; } = new();
    public BicepValue<int> Port { get; set; } = new();
}
