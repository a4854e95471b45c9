/*
 * A marker attribute for properties that carries no data; by default it can be applied only once
 * per property.
 */
using System;

namespace Gallerel.Agent.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ProtectAttribute : Attribute
    {
        public ProtectAttribute() { }
    }
}
