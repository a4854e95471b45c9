// Stand-in for Aspire.Hosting.Azure: an Aspire resource backed by a Bicep module, built from Azure.Provisioning constructs.
using Aspire.Hosting.ApplicationModel;
using Aspire.Hosting.Publishing;
using Azure.Provisioning;

namespace Aspire.Hosting.Azure;

/// <summary>A resource deployed from a Bicep module; its parameters map module inputs to Aspire values.</summary>
public class AzureBicepResource(string name) : Resource(name), IResourceWithParameters
{
    public static class KnownParameters
    {
        public const string UserPrincipalId = "userPrincipalId";
    }

    /// <summary>Module input name → value: a ParameterResource, a BicepOutputReference, a manifest expression or text.</summary>
    public Dictionary<string, object?> Parameters { get; } = new(StringComparer.Ordinal);

    IDictionary<string, object?> IResourceWithParameters.Parameters => Parameters;
}

/// <summary>A Bicep module built in code: <see cref="ConfigureInfrastructure"/> callbacks shape it before it is compiled.</summary>
public class AzureProvisioningResource : AzureBicepResource
{
    public AzureProvisioningResource(string name, Action<AzureResourceInfrastructure> configureInfrastructure) : base(name)
    {
        ConfigureInfrastructure = configureInfrastructure;
        Annotations.Add(new ManifestPublishingCallbackAnnotation(WriteToManifestAsync));
    }

    public Action<AzureResourceInfrastructure> ConfigureInfrastructure { get; protected set; }

    /// <summary>Builds the module afresh: the base callback, then each ConfigureInfrastructure call in order.</summary>
    public virtual Task<AzureResourceInfrastructure> BuildInfrastructureAsync(DistributedApplicationExecutionContext executionContext, CancellationToken cancellationToken)
    {
        Parameters.Clear();
        var infrastructure = new AzureResourceInfrastructure(this, Name);
        ConfigureInfrastructure(infrastructure);
        return Task.FromResult(infrastructure);
    }

    /// <summary>Writes <c>{name}.module.bicep</c> beside the manifest and the manifest entry that points at it.</summary>
    public async Task WriteToManifestAsync(ManifestPublishingContext context)
    {
        var infrastructure = await BuildInfrastructureAsync(context.ExecutionContext, context.CancellationToken).ConfigureAwait(false);
        foreach (var annotation in Annotations.OfType<InfrastructureConfigurationAnnotation>())
        {
            annotation.Configure(infrastructure);
        }

        var bicep = infrastructure.Build().Compile().Single().Value;
        await DeploymentPreflight.CheckAsync(infrastructure, context.CancellationToken).ConfigureAwait(false);

        var file = $"{Name}.module.bicep";
        var directory = Path.GetDirectoryName(context.ManifestPath) ?? Directory.GetCurrentDirectory();
        Directory.CreateDirectory(directory);
        await File.WriteAllTextAsync(Path.Combine(directory, file), bicep, context.CancellationToken).ConfigureAwait(false);

        context.Writer.WriteString("type", "azure.bicep.v0");
        context.Writer.WriteString("path", context.GetManifestRelativePath(Path.Combine(directory, file)));
        context.Writer.WriteStartObject("params");
        foreach (var (name, value) in Parameters)
        {
            context.Writer.WriteString(name, value switch
            {
                IManifestExpressionProvider expression => expression.ValueExpression,
                null => string.Empty,
                _ => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
            });
            context.TryAddDependentResources(value);
        }

        context.Writer.WriteEndObject();
    }
}

/// <summary>The module of an <see cref="AzureProvisioningResource"/> while it is being built.</summary>
public sealed class AzureResourceInfrastructure(AzureProvisioningResource resource, string name)
    : Infrastructure(Infrastructure.NormalizeBicepIdentifier(name))
{
    public AzureProvisioningResource AspireResource { get; } = resource;
}

/// <summary>A ConfigureInfrastructure callback recorded on the resource.</summary>
internal sealed class InfrastructureConfigurationAnnotation(Action<AzureResourceInfrastructure> configure) : IResourceAnnotation
{
    public Action<AzureResourceInfrastructure> Configure { get; } = configure;
}

/// <summary>An output of another module: <c>{resource.outputs.name}</c> in the manifest.</summary>
public sealed class BicepOutputReference(string name, AzureBicepResource resource) : IManifestExpressionProvider, IValueProvider, IValueWithReferences
{
    public string Name { get; } = name;
    public AzureBicepResource Resource { get; } = resource;
    public string ValueExpression => $"{{{Resource.Name}.outputs.{Name}}}";
    public IEnumerable<object> References => [Resource];

    /// <summary>Outputs exist only once Azure has deployed the module; none is deployed from here.</summary>
    public ValueTask<string?> GetValueAsync(CancellationToken cancellationToken = default) =>
        throw new DistributedApplicationException($"Output '{Name}' of '{Resource.Name}' is known only after the module is deployed to Azure.");
}
