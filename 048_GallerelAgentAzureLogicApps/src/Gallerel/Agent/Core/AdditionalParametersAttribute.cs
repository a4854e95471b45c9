/*
 * Marks a class, at most once, with a template name passed to its constructor.
 */
using System;


namespace Gallerel.Agent.Core
{
    [AttributeUsage(AttributeTargets.Class,
                AllowMultiple = false)]
    public class AdditionalParametersAttribute : Attribute
    {
        public AdditionalParametersAttribute(string templateName)
        {
        }
    }
}
