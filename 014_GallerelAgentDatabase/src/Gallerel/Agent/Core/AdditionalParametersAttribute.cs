/*
 * Defines an attribute that can be applied to a class several times, each use naming a template.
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
