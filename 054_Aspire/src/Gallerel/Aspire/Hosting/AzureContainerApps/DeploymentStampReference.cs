/*
 * Exposes one shared IManifestExpressionProvider whose ValueExpression is always the fixed
 * placeholder text {deployment.deploymentStamp}, so every caller gets the same object and the same
 * string.
 */
using Aspire.Hosting.ApplicationModel;

using Azure.Provisioning.Expressions;

#pragma warning disable  AZPROVISION001 // Evaluation-only feature evaluation — see contributing docs

namespace Gallerel.Aspire.Hosting.AzureContainerApps;

/// <summary>
/// Singleton bicep reference for <c>{deployment.deploymentStamp}</c> inside a Container App
/// revision-suffix expression.
/// </summary>
public sealed class DeploymentStampReference : IManifestExpressionProvider
{
    /// <summary>
    /// The private constructor leaves Instance as the only object that can exist.
    /// </summary>
    private DeploymentStampReference()
    {
    }

    /// <summary>Gets the singleton instance.</summary>
    public static DeploymentStampReference Instance { get; } = new();

    /// <inheritdoc/>
    public string ValueExpression => "{deployment.deploymentStamp}";
}
