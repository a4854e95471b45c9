/*
 * Declares a class-level attribute that can be applied several times, each taking a template name.
 */
namespace Gallerel.Agent.Core;

using System;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class AdditionalParametersAttribute : Attribute
{
    public AdditionalParametersAttribute(string templateName)
    {
    }
}
