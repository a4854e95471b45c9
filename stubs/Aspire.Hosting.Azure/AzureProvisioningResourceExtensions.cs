// Stand-in for Aspire.Hosting.Azure: ConfigureInfrastructure and the module parameters made from Aspire values.
using Aspire.Hosting.ApplicationModel;
using Aspire.Hosting.Azure;
using Azure.Provisioning;

namespace Aspire.Hosting;

public static class AzureProvisioningResourceExtensions
{
    public static IResourceBuilder<T> ConfigureInfrastructure<T>(this IResourceBuilder<T> builder, Action<AzureResourceInfrastructure> configure)
        where T : AzureProvisioningResource
    {
        ArgumentNullException.ThrowIfNull(configure);
        return builder.WithAnnotation(new InfrastructureConfigurationAnnotation(configure));
    }

    /// <summary>The module input for an Aspire parameter, declared once under its normalized name.</summary>
    public static ProvisioningParameter AsProvisioningParameter(this ParameterResource parameter, AzureResourceInfrastructure infrastructure,
        string? parameterName = null, bool? isSecure = null) =>
        Declare(infrastructure, parameterName ?? parameter.Name, parameter, isSecure ?? parameter.Secret);

    /// <summary>The module input for a manifest expression (an output, a placeholder the deployment fills in).</summary>
    public static ProvisioningParameter AsProvisioningParameter(this IManifestExpressionProvider expression, AzureResourceInfrastructure infrastructure,
        string parameterName, bool? isSecure = null) =>
        Declare(infrastructure, parameterName, expression, isSecure ?? false);

    private static ProvisioningParameter Declare(AzureResourceInfrastructure infrastructure, string name, object value, bool secure)
    {
        var identifier = Infrastructure.NormalizeBicepIdentifier(name);
        var parameter = infrastructure.GetProvisionableResources().OfType<ProvisioningParameter>().FirstOrDefault(p => p.BicepIdentifier == identifier);
        if (parameter is null)
        {
            parameter = new ProvisioningParameter(identifier, typeof(string)) { IsSecure = secure };
            infrastructure.Add(parameter);
        }

        infrastructure.AspireResource.Parameters[identifier] = value;
        return parameter;
    }
}
