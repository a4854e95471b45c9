using System;


namespace Gallerel.Agent.Core;

/// <summary>
/// Protect Settings File
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class AgentSettingsAttribute : Attribute
{
    /// <summary>
    /// Protect Settings File
    /// </summary>
    public AgentSettingsAttribute()
    {

    }
}



/// <summary>
/// Protect Property in Settings
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class ProtectAttribute : Attribute
{
    /// <summary>
    /// Protect Property in Settings
    /// </summary>
    public ProtectAttribute()
    {

    }
}
