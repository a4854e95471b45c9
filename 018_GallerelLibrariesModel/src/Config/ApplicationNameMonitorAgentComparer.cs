/*
 * Identifies an application by its monitor agent id plus its name, ignoring case, so the same name
 * under two agents counts as two applications.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// This comparer will check for Application.Name + Application.MonitorAgent.MonitorAgentId
/// Case insensitive compares name.
/// </summary>
public class ApplicationNameMonitorAgentComparer : IEqualityComparer<Application>
{
    public bool Equals(Application x, Application y)
    {
        // Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        // Check whether any of the compared objects is null.
        if (x == null || y == null)
        {
            return false;
        }

        // Lifted comparison: two missing agents match, while a missing agent against one that has
        // an id does not.
        if (x.MonitorAgent?.MonitorAgentId != y.MonitorAgent?.MonitorAgentId)
        {
            return false;
        }

        return string.Compare(x.Name, y.Name, ignoreCase: true) == 0;
    }

    public int GetHashCode(Application obj)
    {
        if (obj == null)
        {
            return 0;
        }

        // Nulls become 0 and an empty name, so hashing never throws on a missing agent or name.
        return HashCode.Combine(
            obj.MonitorAgent?.MonitorAgentId ?? 0,
            StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name ?? string.Empty));
    }
}
