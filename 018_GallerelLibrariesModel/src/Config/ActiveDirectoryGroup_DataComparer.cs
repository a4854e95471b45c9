/*
 * Compares groups by configured content: Name and Description exactly, with a culture-sensitive
 * and case-sensitive comparison, and then the role sets by role name through Role_NameComparer.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Use this comparer when you want to compare configuration settings on object level.
/// </summary>
public class ActiveDirectoryGroup_DataComparer : IEqualityComparer<ActiveDirectoryGroup>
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

        //Check conditions...

        if (string.Compare(x.Name, y.Name, false) != 0)
        {
            return false;
        }

        if (string.Compare(x.Description, y.Description, false) != 0)
        {
            return false;
        }

        // Role collections are compared only when both exist; a null collection equals only
        // another null one, so null and an empty list differ.
        if (y.Roles != null && x.Roles != null)
        {
            var roleComparer = new Role_NameComparer();
            var missingInX = x.Roles.Except(y.Roles, roleComparer);
            var missingInY = y.Roles.Except(x.Roles, roleComparer);
            // Except works on sets, so duplicates are ignored: roles A, A, B against A, B leave
            // both differences empty, and the groups count as equal.
            if (missingInX.Count() > 0 || missingInY.Count() > 0)
            {
                return false;
            }
        }
        else
        {
            if (x.Roles == null && y.Roles != null)
            {
                return false;
            }

            if (y.Roles == null && x.Roles != null)
            {
                return false;
            }
        }

        return true;
    }

    public int GetHashCode(ActiveDirectoryGroup obj)
    {
        // The hash text joins Name and Description, and the distinct role hashes are combined
        // without regard to order; a null obj throws.
        var hashContent = $"{obj.Name}{obj.Description}";
        var roleHash = 0;

        if (obj.Roles != null)
        {
            var roleComparer = new Role_NameComparer();
            foreach (var role in obj.Roles.Distinct(roleComparer))
            {
                roleHash ^= roleComparer.GetHashCode(role);
            }
        }

        return hashContent.GetHashCode() ^ roleHash;
    }
}
