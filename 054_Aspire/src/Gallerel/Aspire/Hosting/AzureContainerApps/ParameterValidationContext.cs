/*
 * Gives a parameter validation's condition callback two tools: Value turns an Aspire parameter
 * into a Bicep identifier, and Define queues a named Bicep variable and returns a reference to it.
 * Parameter names come from the module-input map passed to the internal constructor, and any
 * parameter not found there is collected for MissingParameters. Queued variables stay out of the
 * infrastructure until CommitDefinitions adds them, so the callback has to run before that call.
 */
using Aspire.Hosting.ApplicationModel;
using Aspire.Hosting.Azure;

using Azure.Provisioning;
using Azure.Provisioning.Expressions;
using Azure.Provisioning.Primitives;

#pragma warning disable AZPROVISION001 // Evaluation-only feature — see contributing docs

namespace Gallerel.Aspire.Hosting.AzureContainerApps;

/// <summary>
/// Supplies Bicep variable declarations and existing-parameter expressions for a
/// <see cref="ParameterValidation"/>.
/// </summary>
public sealed class ParameterValidationContext
{
    private readonly AzureResourceInfrastructure _infrastructure;
    /// <summary>
    /// Keyed by parameter resource; each value is the Bicep input name that Value emits for that
    /// parameter.
    /// </summary>
    private readonly IReadOnlyDictionary<ParameterResource, string> _moduleParameters;
    private readonly List<ProvisioningVariable> _definitions = new();
    /// <summary>
    /// Reference equality tracks two distinct resources that share a name separately, and records a
    /// parameter requested twice only once.
    /// </summary>
    private readonly HashSet<ParameterResource> _missing = new(ReferenceEqualityComparer.Instance);

    internal ParameterValidationContext(
        AzureResourceInfrastructure infrastructure,
        IReadOnlyDictionary<ParameterResource, string> moduleParameters)
    {
        _infrastructure = infrastructure;
        _moduleParameters = moduleParameters;
    }

    internal IReadOnlyCollection<ParameterResource> MissingParameters => _missing;

    /// <summary>
    /// Declares a Bicep variable in the condition scope and returns a reference to it.
    /// </summary>
    /// <param name="name">The Bicep variable name.</param>
    /// <param name="value">The variable initializer.</param>
    /// <returns>An expression referencing the declared variable.</returns>
    public BicepExpression Define(string name, BicepExpression value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        ArgumentNullException.ThrowIfNull(value);

        // The variable is held only in _definitions; nothing reaches the infrastructure until
        // CommitDefinitions runs.
        var variable = new ProvisioningVariable(Infrastructure.NormalizeBicepIdentifier(name), typeof(object)) { Value = value };
        _definitions.Add(variable);
        // Uses the variable's BicepIdentifier rather than the raw name, so the reference matches
        // the normalized declaration.
        return new IdentifierExpression(variable.BicepIdentifier);
    }

    /// <summary>
    /// Returns the validation copy of a Bicep-backed Aspire parameter. A parameter that has no module input in
    /// the current manifest is recorded in <see cref="MissingParameters"/>.
    /// </summary>
    /// <param name="parameter">The Aspire parameter resource.</param>
    /// <returns>An expression that references the Bicep input or its validation fallback.</returns>
    public BicepExpression Value(ParameterResource parameter)
    {
        ArgumentNullException.ThrowIfNull(parameter);

        if (_moduleParameters.TryGetValue(parameter, out var parameterName))
        {
            return new IdentifierExpression(parameterName);
        }

        // Fall back to the normalized parameter name so the validation output still compiles.
        _missing.Add(parameter);
        return new IdentifierExpression(Infrastructure.NormalizeBicepIdentifier(parameter.Name));
    }

    /// <summary>
    /// Returns the validation copy of an Aspire parameter builder.
    /// </summary>
    /// <param name="parameter">The Aspire parameter resource builder.</param>
    /// <returns>An expression that references the Bicep input or its validation fallback.</returns>
    public BicepExpression Value(IResourceBuilder<ParameterResource> parameter)
    {
        ArgumentNullException.ThrowIfNull(parameter);

        return Value(parameter.Resource);
    }

    /// <summary>
    /// Adds the queued variables to the infrastructure in the order Define was called.
    /// </summary>
    internal void CommitDefinitions()
    {
        foreach (var definition in _definitions)
        {
            _infrastructure.Add(definition);
        }
    }
}
