/*
 * A marker attribute that carries no values and can be put on a class at most once.
 */
using System;

namespace Gallerel.Agent.Core
{
    [AttributeUsage(AttributeTargets.Class,
                    AllowMultiple = false)]
    public class AgentSettingsAttribute : Attribute
    {
        public AgentSettingsAttribute() 
        {
        }
    }
}
