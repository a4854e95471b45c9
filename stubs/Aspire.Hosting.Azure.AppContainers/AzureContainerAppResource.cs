// Stand-in for Aspire.Hosting.Azure.AppContainers: the Container App or Job module of one compute resource, built from
// the resource's image, endpoint, environment and arguments when the manifest is written.
using Aspire.Hosting.ApplicationModel;
using Aspire.Hosting.Azure;
using Azure.Provisioning;
using Azure.Provisioning.AppContainers;
using Azure.Provisioning.Expressions;
using Azure.Provisioning.Resources;

namespace Aspire.Hosting.Azure.AppContainers;

public sealed class AzureContainerAppResource : AzureProvisioningResource
{
    private readonly Func<AzureContainerAppEnvironmentResource> _environment;

    internal AzureContainerAppResource(string name, IComputeResource target, Func<AzureContainerAppEnvironmentResource> environment, bool job)
        : base(name, _ => { })
    {
        TargetResource = target;
        _environment = environment;
        IsJob = job;
    }

    public IComputeResource TargetResource { get; }
    internal bool IsJob { get; }
    internal List<Action<AzureResourceInfrastructure, ContainerApp>> AppCustomizations { get; } = [];
    internal List<Action<AzureResourceInfrastructure, ContainerAppJob>> JobCustomizations { get; } = [];

    public override async Task<AzureResourceInfrastructure> BuildInfrastructureAsync(DistributedApplicationExecutionContext executionContext, CancellationToken cancellationToken)
    {
        var infrastructure = await base.BuildInfrastructureAsync(executionContext, cancellationToken).ConfigureAwait(false);
        var environment = _environment();
        var target = TargetResource;
        var identifier = Infrastructure.NormalizeBicepIdentifier(target.Name);

        var environmentId = environment.ContainerAppEnvironmentId.AsProvisioningParameter(infrastructure, $"{environment.Name}_outputs_azure_container_apps_environment_id");
        var registry = environment.ContainerRegistryUrl.AsProvisioningParameter(infrastructure, $"{environment.Name}_outputs_azure_container_registry_endpoint");
        var registryIdentity = environment.ContainerRegistryManagedIdentityId.AsProvisioningParameter(infrastructure, $"{environment.Name}_outputs_azure_container_registry_managed_identity_id");

        var container = new ContainerAppContainer { Name = target.Name };
        if (target is ProjectResource)
        {
            // Aspire builds the project's image and pushes it; the deployment passes its name and port in.
            container.Image = new ContainerImageOf(target, "containerImage").AsProvisioningParameter(infrastructure, $"{identifier}_containerimage");
        }
        else if (target.Annotations.OfType<ContainerImageAnnotation>().LastOrDefault() is { } image)
        {
            container.Image = $"{(image.Registry is null ? string.Empty : image.Registry + "/")}{image.Image}:{image.Tag ?? "latest"}";
        }

        if (target is ContainerResource { Entrypoint: { } entrypoint })
        {
            container.Command.Add(entrypoint);
        }

        var environmentVariables = new Dictionary<string, object>();
        var environmentContext = new EnvironmentCallbackContext(executionContext, target, environmentVariables, cancellationToken);
        foreach (var callback in target.Annotations.OfType<EnvironmentCallbackAnnotation>())
        {
            await callback.Callback(environmentContext).ConfigureAwait(false);
        }

        foreach (var (name, value) in environmentVariables)
        {
            container.Env.Add(new ContainerAppEnvironmentVariable { Name = name, Value = Input(infrastructure, value, name) });
        }

        var arguments = new List<object>();
        var argumentsContext = new CommandLineArgsCallbackContext(arguments, target, cancellationToken) { ExecutionContext = executionContext };
        foreach (var callback in target.Annotations.OfType<CommandLineArgsCallbackAnnotation>())
        {
            await callback.Callback(argumentsContext).ConfigureAwait(false);
        }

        for (var i = 0; i < arguments.Count; i++)
        {
            container.Args.Add(Input(infrastructure, arguments[i], $"{identifier}_arg{i}"));
        }

        var identity = new ManagedServiceIdentity { ManagedServiceIdentityType = ManagedServiceIdentityType.UserAssigned };
        identity.UserAssignedIdentities[$"'${{{registryIdentity.BicepIdentifier}}}'"] = new UserAssignedIdentityDetails();
        var credentials = new ContainerAppRegistryCredentials { Server = registry, Identity = registryIdentity };

        if (IsJob)
        {
            var job = new ContainerAppJob(identifier) { Name = target.Name.ToLowerInvariant(), EnvironmentId = environmentId, Identity = identity };
            job.Configuration.ReplicaTimeout = 1800;
            job.Configuration.Registries.Add(credentials);
            job.Template.Containers.Add(container);
            infrastructure.Add(job);
            JobCustomizations.ForEach(customize => customize(infrastructure, job));
            return infrastructure;
        }

        var app = new ContainerApp(identifier) { Name = target.Name.ToLowerInvariant(), EnvironmentId = environmentId, Identity = identity };
        app.Configuration.Registries.Add(credentials);
        if (target.Annotations.OfType<EndpointAnnotation>().FirstOrDefault(e => e.UriScheme is "http" or "https") is { } endpoint)
        {
            // Any http or https endpoint makes the ingress external here. Aspire makes ingress
            // external only for endpoints marked external, as WithExternalHttpEndpoints does, and
            // keeps the others internal.
            app.Configuration.Ingress.External = true;
            app.Configuration.Ingress.TargetPort = target is ProjectResource
                ? new BicepValue<int>(new FunctionCallExpression(new IdentifierExpression("int"),
                    new IdentifierExpression(new ContainerImageOf(target, "containerPort").AsProvisioningParameter(infrastructure, $"{identifier}_containerport").BicepIdentifier)))
                : endpoint.TargetPort ?? 8080;
        }

        app.Template.Containers.Add(container);
        infrastructure.Add(app);
        AppCustomizations.ForEach(customize => customize(infrastructure, app));
        return infrastructure;
    }

    /// <summary>
    /// A value the container receives: text stays literal, an Aspire parameter becomes a module input of its own name,
    /// and any other reference becomes a module input carrying its manifest expression.
    /// </summary>
    private static BicepValue<string> Input(AzureResourceInfrastructure infrastructure, object value, string name) => value switch
    {
        string text => text,
        ParameterResource parameter => parameter.AsProvisioningParameter(infrastructure),
        IManifestExpressionProvider expression => expression.AsProvisioningParameter(infrastructure, name,
            isSecure: expression is ReferenceExpression reference && reference.ValueProviders.OfType<ParameterResource>().Any(p => p.Secret)),
        _ => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty,
    };

    /// <summary>A value of the built image that the deployment fills in: <c>{resource.containerImage}</c>.</summary>
    private sealed class ContainerImageOf(IResource resource, string property) : IManifestExpressionProvider
    {
        public string ValueExpression => $"{{{resource.Name}.{property}}}";
    }
}
