/*
 * Decides whether two roles hold the same data: Name and Description are compared
 * case-sensitively, then Users and Active Directory groups are compared as sets. GetHashCode
 * combines the name, the description and the user names only.
 */
using System.Linq;
using System.Text;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Role_DataComparer
/// </summary>
public class Role_DataComparer : IEqualityComparer<Role>
{

    /// <summary>
    /// Equals
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public bool Equals(Role x, Role y)
    {
        if (object.ReferenceEquals(x, y)) return true;

        if (x == null || y == null)
            return false;

        // Compare properties...

        if (string.Compare(x.Name, y.Name, false) != 0) return false;
        // Description is not null-coalesced here, so a null and an empty description count as
        // different.
        if (string.Compare(x.Description, y.Description, false) != 0) return false;

        // Compared as sets by User_DomainUserNameComparer in both directions: {a, b} against {b,
        // a} is equal, while {a} against {a, b} is not, because b is left over in the second
        // Except.
        if (y.Users != null && x.Users != null)
        {
            var comparer = new User_DomainUserNameComparer();
            IEnumerable<User> result1 = x.Users.Except(y.Users, comparer);
            IEnumerable<User> result2 = y.Users.Except(x.Users, comparer);

            if (result1.Count() > 0 || result2.Count() > 0) return false;
        }
        else
        {
            // A null list and a non-null one differ even when the non-null list is empty; two null
            // lists count as equal.
            if (x.Users == null && y.Users != null)
                return false;

            if (y.Users == null && x.Users != null)
                return false;
        }

        // Same two-way Except check for groups, using
        // ActiveDirectoryGroup_DomainGroupNameComparer.
        if (y.ActiveDirectoryGroups != null && x.ActiveDirectoryGroups != null)
        {
            var comparer = new ActiveDirectoryGroup_DomainGroupNameComparer();
            IEnumerable<ActiveDirectoryGroup> result1 = x.ActiveDirectoryGroups.Except(y.ActiveDirectoryGroups, comparer);
            IEnumerable<ActiveDirectoryGroup> result2 = y.ActiveDirectoryGroups.Except(x.ActiveDirectoryGroups, comparer);

            if (result1.Count() > 0 || result2.Count() > 0)
                return false;
        }
        else
        {
            if (x.ActiveDirectoryGroups == null && y.ActiveDirectoryGroups != null)
                return false;

            if (y.ActiveDirectoryGroups == null && x.ActiveDirectoryGroups != null)
                return false;
        }

        return true;
    }

    /// <summary>
    /// GetHashCode
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public int GetHashCode(Role obj)
    {
        // Builds one string from Name, Description (null as empty) and each user's DomainUserName,
        // then hashes it; groups are left out, so roles that differ only in groups share a hash
        // while Equals still tells them apart.
        var hashCode = new StringBuilder();
        hashCode.Append($"{obj.Name}{obj.Description ?? string.Empty}");

        if (obj.Users != null && obj.Users.Count > 0)
        {
            foreach (var user in obj.Users)
            {
                hashCode.Append(user.DomainUserName);
            }
        }

        return hashCode.ToString().GetHashCode();
    }
}
