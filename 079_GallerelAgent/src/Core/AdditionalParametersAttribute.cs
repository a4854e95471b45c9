/*
 * Class-only marker attribute; the constructor accepts a template name but does not keep it.
 */
namespace Gallerel.Agent.Core;

[AttributeUsage(AttributeTargets.Class)]
public class AdditionalParametersAttribute : Attribute
{
    public AdditionalParametersAttribute(string templateName)
    {
    }
}
