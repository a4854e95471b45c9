using Aspire.Hosting.ApplicationModel;

using Azure.Provisioning;
using Azure.Provisioning.Expressions;
using Azure.Provisioning.Primitives;

#pragma warning disable AZPROVISION001 // Evaluation-only feature — see contributing docs

namespace Gallerel.Aspire.Hosting.AzureContainerApps;

/// <summary>
/// A condition validated before a Bicep deployment.
/// </summary>
/// <param name="Parameter">The Aspire parameter being validated.</param>
/// <param name="Message">The message shown when the condition evaluates to true.</param>
/// <param name="Condition">Produces the Bicep expression that flags an invalid value.</param>
public sealed record ParameterValidation(ParameterResource Parameter, string Message, Func<ParameterValidationContext, BicepExpression> Condition);
