namespace Gallerel.Agent.Core;

/// <summary>
/// Dedicated to aid configuring Agents/Connectors.
/// </summary>
/// <remarks>
/// <example>
/// Below example defines a model for a demo agent
/// <code>
/// [AdditionalParameters(templateName: "Gallerel_Agent.Demo.exe")]
/// </code>
/// </example>
/// </remarks>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class AdditionalParametersAttribute(string templateName) : Attribute
{
}
