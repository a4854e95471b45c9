/*
 * Defines a marker attribute for classes that can be applied several times to one class, each use
 * naming a template.
 */
using System;

namespace Gallerel.Agent.Core
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AdditionalParametersAttribute : Attribute
    {
        public AdditionalParametersAttribute(string templateName)
        {
        }
    }
}
