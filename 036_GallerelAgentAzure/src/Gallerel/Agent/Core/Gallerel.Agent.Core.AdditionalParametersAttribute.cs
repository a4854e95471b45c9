namespace Gallerel.Agent.Core;

/// <summary>
/// Attribute that can be applied to probe classes to provide configuration templates
/// for additional monitoring capabilities.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class AdditionalParametersAttribute(string templateName) : Attribute
{
}
