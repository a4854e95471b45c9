/*
 * Treats two groups as equal when their combined DOMAIN\Group names match, ignoring case under the
 * current culture, so sets and Distinct collapse groups that share that name.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config;

public class ActiveDirectoryGroup_DomainGroupNameComparer : IEqualityComparer<ActiveDirectoryGroup>
{
    public bool Equals(ActiveDirectoryGroup x, ActiveDirectoryGroup y)
    {
        //Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        //Check whether any of the compared objects is null.
        if (x == null || y == null)
        {
            return false;
        }

        return string.Compare(x.DomainGroupName, y.DomainGroupName, true) == 0;
    }

    public int GetHashCode(ActiveDirectoryGroup activeDirectoryGroup)
    {
        // Hashes with the same current-culture, case-insensitive rule as Equals; a null group
        // throws here, although Equals accepts null.
        return StringComparer.CurrentCultureIgnoreCase.GetHashCode(activeDirectoryGroup.DomainGroupName);
    }
}
