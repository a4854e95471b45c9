/*
 * Property-only marker attribute with no data; only whether a property carries it can matter.
 */
namespace Gallerel.Agent.Core;

[AttributeUsage(AttributeTargets.Property)]
public class ProtectAttribute : Attribute
{
    public ProtectAttribute()
    {
    }
}
