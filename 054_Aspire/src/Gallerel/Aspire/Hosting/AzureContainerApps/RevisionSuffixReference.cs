/*
 * Exposes one shared IManifestExpressionProvider whose ValueExpression is always the fixed
 * placeholder text {deployment.revisionSuffix}, the same string for every caller.
 */
using Aspire.Hosting.ApplicationModel;

using Azure.Provisioning.Expressions;

#pragma warning disable  AZPROVISION001 // Evaluation-only feature evaluation — see contributing docs

namespace Gallerel.Aspire.Hosting.AzureContainerApps;

/// <summary>
/// Singleton bicep reference for <c>{deployment.revisionSuffix}</c>.
/// </summary>
public sealed class RevisionSuffixReference : IManifestExpressionProvider
{
    /// <summary>
    /// The private constructor makes Instance the only object of this type.
    /// </summary>
    private RevisionSuffixReference()
    {
    }

    /// <summary>Gets the singleton instance.</summary>
    public static RevisionSuffixReference Instance { get; } = new();

    /// <inheritdoc/>
    public string ValueExpression => "{deployment.revisionSuffix}";
}
