// Stand-in for ORMi's mapping attributes and instance base (ORMi is not served here).
using System;

namespace ORMi
{
    /// <summary>Names the WMI class a type is read from.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class WMIClassAttribute : Attribute
    {
        public WMIClassAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Names the WMI property a member is filled from.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WMIPropertyAttribute : Attribute
    {
        public WMIPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Keeps a member out of the mapping.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WMIIgnoreAttribute : Attribute
    {
    }

    /// <summary>Base of the mapped WMI types.</summary>
    public abstract class WMIInstance
    {
    }
}
