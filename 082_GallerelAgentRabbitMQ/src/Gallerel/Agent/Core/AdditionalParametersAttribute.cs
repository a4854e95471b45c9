using System.Diagnostics.CodeAnalysis;


namespace Gallerel.Agent.Core;

/// <summary>
/// Additional parameters for the Gallerel Agent.
/// It assigns a template name and a list of parameters to the template.
/// </summary>
/// <param name="templateName"> The Name of the template.</param>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class AdditionalParametersAttribute(string templateName) : Attribute
{
}
