using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// A monitored application owned by one monitor agent.
/// </summary>
public class Application : MonitorItem
{
    public int? ApplicationId { get; set; }
    public MonitorAgent MonitorAgent { get; set; }

    public List<Article> Articles { get; set; }

    /// <summary>
    /// Tags the item as an application so generic config handling can dispatch on its type.
    /// </summary>
    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.Application;
    }
}

/// <summary>
/// Identifies applications by monitor agent and name, with the name compared ignoring case.
/// </summary>
public class ApplicationNameMonitorAgentComparer : IEqualityComparer<Application>
{
    public bool Equals(Application x, Application y)
    {
        // Compare by MonitorAgentId AND Name only.

        // Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y)) return true;

        // Check whether any of the compared objects is null.
        if (x == null || y == null) return false;

        // Check MonitorAgentId
        if (x.MonitorAgent?.MonitorAgentId != y.MonitorAgent?.MonitorAgentId) return false;

        // Check Name
        if (string.Compare(x.Name, y.Name, true) != 0) return false;

        return true;
    }

    /// <summary>
    /// Null instances and a missing agent hash as agent 0, and a null name as empty, so this method
    /// never throws.
    /// </summary>
    public int GetHashCode(Application obj)
    {
        if (obj == null) return 0;

        var monitorAgentId = obj.MonitorAgent?.MonitorAgentId;

        // Ordinal ignore-case hashing, so names differing only in case hash alike, as Equals
        // requires.
        return HashCode.Combine(monitorAgentId.GetValueOrDefault(), StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name ?? string.Empty));
    }
}

/// <summary>
/// Detects changes in name or description, both compared case-sensitively.
/// </summary>
public class ApplicationDataComparer : IEqualityComparer<Application>
{
    public bool Equals(Application x, Application y)
    {
        // Compare most important properties (values).

        //Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y)) return true;

        //Check whether any of the compared objects is null.
        if (x == null || y == null) return false;

        //Check whether the Application match
        if (string.Compare(x.Name, y.Name,false) != 0) return false;
        if (string.Compare(x.Description, y.Description, false) != 0) return false;
        return true;
    }

    /// <summary>
    /// Hashes the name only, which is consistent because equal objects always have equal names.
    /// </summary>
    public int GetHashCode(Application obj)
    {
        // Create hashcode for the arguments

        var hashCode = obj.Name.GetHashCode();
        return hashCode;
    }
}
