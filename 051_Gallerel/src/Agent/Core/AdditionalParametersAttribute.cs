using System;

namespace Gallerel.Agent.Core;

/// <summary>
/// Custom attribute to mark templates with additional parameters
/// Specified on class level which means that many AdditionalParameters can be provided.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class AdditionalParametersAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AdditionalParametersAttribute"/> class.
    /// </summary>
    public AdditionalParametersAttribute(string templateName)
    {

    }
}
