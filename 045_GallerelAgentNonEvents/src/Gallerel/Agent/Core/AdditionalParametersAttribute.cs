/*
 * Declares a class attribute that may be applied to the same class more than once.
 */
using System;
namespace Gallerel.Agent.Core
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AdditionalParametersAttribute : Attribute
    {
        public AdditionalParametersAttribute(String templateName)
        {
        }
    }
}
