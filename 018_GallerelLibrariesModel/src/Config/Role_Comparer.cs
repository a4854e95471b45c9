/*
 * Two equality comparers for Role. The first counts roles with the same Name, ignoring case, as
 * equal. The second compares Name, Description, Users and ActiveDirectoryGroups by content and
 * never looks at ids. Both return true at once for the same reference and false when only one side
 * is null. Collection members are matched through the domain user name and domain group name
 * comparers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Gallerel.Libraries.Model.Config
{
    /// <inheritdoc />
    /// <summary>
    /// Not used currently.
    /// </summary>
    public class Role_NameComparer : IEqualityComparer<Role>
    {
        public bool Equals(Role x, Role y)
        {
            // Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            // Check whether any of the compared objects is null.
            if (x == null || y == null)
                return false;

            // Uses a current-culture, case-insensitive comparison, so "Admin" and "admin" are
            // equal.
            return string.Compare(x.Name, y.Name, true) == 0;
        }

        public int GetHashCode(Role obj)
        {
            // Uses the same culture and case rule as Equals, so names that Equals treats as equal
            // get the same hash.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
        }
    }

    /// <inheritdoc />
    /// <summary>
    /// Compares content and not Ids.
    /// </summary>
    public class Role_DataComparer : IEqualityComparer<Role>
    {
        public bool Equals(Role x, Role y)
        {
            // Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y)) return true;

            // Check whether any of the compared objects is null.
            if (x == null || y == null)
                return false;

            // Compare Metadata.
            if (string.Compare(x.Name, y.Name, false) != 0)
                return false;

            // Name and Description are compared case-sensitively, and two null values count as
            // equal.
            if (string.Compare(x.Description, y.Description, false) != 0)
                return false;

            // Compare Users
            if (y.Users != null && x.Users != null)
            {
                var userComparer = new User_DomainUserNameComparer();
                // Takes the set difference in both directions, so order and repeats don't matter.
                // For example, {a,b} matches {b,a,a}, but {a} does not match {a,b}.
                var add = x.Users.Except(y.Users, userComparer);
                var remove = y.Users.Except(x.Users, userComparer);
                if (add.Count() > 0 || remove.Count() > 0)
                    return false;
            }
            else
            {
                // Here at least one list is null. The roles are equal only if both lists are null,
                // so a null list and an empty list differ.
                if (x.Users == null && y.Users != null)
                    return false;

                if (y.Users == null && x.Users != null)
                    return false;
            }

            // Compare Active Directory Groups
            if (y.ActiveDirectoryGroups != null && x.ActiveDirectoryGroups != null)
            {
                var adgroupcomparer = new ActiveDirectoryGroup_DomainGroupNameComparer();
                // The groups get the same two-way set difference as the users.
                var q = x.ActiveDirectoryGroups.Except(y.ActiveDirectoryGroups, adgroupcomparer);
                var remove = y.ActiveDirectoryGroups.Except(x.ActiveDirectoryGroups, adgroupcomparer);
                if (q.Count() > 0 || remove.Count() > 0) return false;
            }
            else
            {
                if (x.ActiveDirectoryGroups == null && y.ActiveDirectoryGroups != null)
                    return false;

                if (y.ActiveDirectoryGroups == null && x.ActiveDirectoryGroups != null)
                    return false;
            }

            // Every content check passed; RoleId itself is never compared.
            return true;
        }

        
        public int GetHashCode(Role obj)
        {
            // Hash Data.
            var hashedString = new StringBuilder();

            // The hash is built from Name, Description and each user's DomainUserName in list
            // order. Active Directory groups are not part of the hash.
            hashedString.Append($"{obj.Name}{(obj.Description ?? string.Empty)}");

            if (obj.Users != null && obj.Users.Count > 0)
            {
                foreach (var user in obj.Users)
                {
                    hashedString.Append(user.DomainUserName);
                }
            }

            return hashedString.ToString().GetHashCode();
        }
    }
}
