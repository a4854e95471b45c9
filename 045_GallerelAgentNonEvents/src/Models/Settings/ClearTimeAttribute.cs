namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
///     Marks the property that stores the clearance timestamp.
///     Identifies which <see cref="Gallerel.Agent.NonEvents.Models.Settings.Interfaces.IClearableConfiguration.ClearTime" /> property is backing the clearance support,
///     enabling generic clearance handling in the Service layer and in Clear-Actions.
/// </summary>
[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public sealed class ClearTimeAttribute : Attribute
{
}
