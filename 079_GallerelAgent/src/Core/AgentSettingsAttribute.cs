/*
 * Parameterless marker attribute allowed only on classes; it carries no data.
 */
namespace Gallerel.Agent.Core;

[AttributeUsage(AttributeTargets.Class)]
public class AgentSettingsAttribute : Attribute
{
    public AgentSettingsAttribute()
    {
    }
}
