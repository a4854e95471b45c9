// Stand-in for Aspire.Hosting.Azure.AppContainers: adds the environment and publishes resources into it as Container Apps or Jobs.
using Aspire.Hosting.ApplicationModel;
using Aspire.Hosting.Azure;
using Aspire.Hosting.Azure.AppContainers;
using Azure.Provisioning.AppContainers;

namespace Aspire.Hosting;

public static class AzureContainerAppExtensions
{
    public static IResourceBuilder<AzureContainerAppEnvironmentResource> AddAzureContainerAppEnvironment(this IDistributedApplicationBuilder builder, string name)
    {
        ArgumentNullException.ThrowIfNull(builder);
        var environment = new AzureContainerAppEnvironmentResource(name);
        // In run mode there is no Azure to deploy to, so the environment is not part of the model.
        return builder.ExecutionContext.IsRunMode ? builder.CreateResourceBuilder(environment) : builder.AddResource(environment);
    }

    public static IResourceBuilder<T> PublishAsAzureContainerApp<T>(this IResourceBuilder<T> builder, Action<AzureResourceInfrastructure, ContainerApp> configure)
        where T : IComputeResource
    {
        Target(builder, job: false)?.AppCustomizations.Add(configure);
        return builder;
    }

    public static IResourceBuilder<T> PublishAsAzureContainerAppJob<T>(this IResourceBuilder<T> builder, Action<AzureResourceInfrastructure, ContainerAppJob> configure)
        where T : IComputeResource
    {
        Target(builder, job: true)?.JobCustomizations.Add(configure);
        return builder;
    }

    /// <summary>The resource's Container App module, made on the first call; publish mode only.</summary>
    private static AzureContainerAppResource? Target<T>(IResourceBuilder<T> builder, bool job) where T : IComputeResource
    {
        if (!builder.ApplicationBuilder.ExecutionContext.IsPublishMode)
        {
            return null;
        }

        if (builder.Resource.Annotations.OfType<DeploymentTargetAnnotation>().LastOrDefault()?.DeploymentTarget is AzureContainerAppResource existing)
        {
            return existing;
        }

        var resources = builder.ApplicationBuilder.Resources;
        var target = new AzureContainerAppResource($"{builder.Resource.Name}-{(job ? "containerappjob" : "containerapp")}", builder.Resource,
            () => resources.OfType<AzureContainerAppEnvironmentResource>().SingleOrDefault()
                ?? throw new DistributedApplicationException(
                    $"'{builder.Resource.Name}' is published as a Container App, but the AppHost adds no AddAzureContainerAppEnvironment."),
            job);
        builder.WithAnnotation(new DeploymentTargetAnnotation(target));
        // The module is its own manifest entry (azure.bicep.v0) beside the resource's.
        builder.ApplicationBuilder.AddResource(target);
        return target;
    }
}
