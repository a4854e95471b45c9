using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// A directory group granted roles. It can be identified either by a combined "DOMAIN\Group" string
/// or by separate Domain and Name fields.
/// </summary>
[Serializable]
public class ActiveDirectoryGroup : ConfigActiveDeletedItem
{
    private string domainGroupName;

    /// <summary>
    /// New groups start active.
    /// </summary>
    public ActiveDirectoryGroup()
    {
        IsActive = true;
    }

    public int? ActiveDirectoryGroupId { get; set; }

    [Required]
    [StringLength(256)]
    public string Domain { get; set; }

    [Required]
    [StringLength(256)]
    public string Name { get; set; }

    public string Description { get; set; }
    public virtual ICollection<Role> Roles { get; set; }

    /// <summary>
    /// The part after the first backslash of the combined string. It is null when the string is
    /// empty or has no backslash; "\Group" gives "Group".
    /// </summary>
    public virtual string GroupName
    {
        // Anything after a second backslash is dropped: "A\B\C" gives "B".
        get { return !string.IsNullOrEmpty(domainGroupName) && domainGroupName.IndexOf('\\') >= 0 ? domainGroupName.Split('\\')[1] : null; }
    }

    /// <summary>
    /// Needs a backslash after position 0, so "\Group" gives no domain name, while GroupName still
    /// gives "Group".
    /// </summary>
    public virtual string DomainName
    {
        get { return !string.IsNullOrEmpty(domainGroupName) && domainGroupName.IndexOf('\\') > 0 ? domainGroupName.Split('\\')[0] : null; }
    }

    /// <summary>
    /// Reads back from the stored combined string when one was set, otherwise from Domain and Name.
    /// For example, Domain "CORP" and Name "Ops" give "CORP\Ops".
    /// </summary>
    [Required]
    public virtual string DomainGroupName
    {
        get
        {
            if (!string.IsNullOrEmpty(domainGroupName)) return DomainName + "\\" + GroupName; // Kicks in when we are setting DomainGroupName in Client GUI, the DomainGroupName is koupling of DomainName and GroupName fields.
            return Domain + "\\" + Name; // Kicks in when we are using Domain and Name in Web Services, the DomainGroupName is getting created from fields Domain and Name.
        }
        // Stores the value as given; the getter rebuilds it from its parsed parts.
        set { domainGroupName = value; }
    }

    /// <summary>
    /// Returns the directory group id through the shared config item contract.
    /// </summary>
    public override int? GetItemId()
    {
        return ActiveDirectoryGroupId;
    }

    /// <summary>
    /// Tags the item as a directory group so generic config handling can dispatch on its type.
    /// </summary>
    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.ActiveDirectoryGroup;
    }

    /// <summary>
    /// API save shape: roles are sent as references, and the derived name parts are hidden behind
    /// private members.
    /// </summary>
    public abstract class ApiSave_ActiveDirectoryGroup : ActiveDirectoryGroup
    {
        public new ICollection<Role.Api_Role_Ref> Roles { get; set; }

#pragma warning disable S4487
        private new string GroupName { get; }
#pragma warning restore S4487
        private new string DomainName { get; }
    }

    /// <summary>
    /// Reference to an existing group by id only.
    /// </summary>
    public class Api_ActiveDirectoryGroup_Ref
    {
        public int ActiveDirectoryGroupId { get; set; }
    }
}

/// <summary>
/// Kept only so existing references fail at compile time with a pointer to the replacement.
/// </summary>
[Obsolete("Use ActiveDirectoryGroup_Id_Comparer instead", true)]
public class ActiveDirectoryGroup_IdComparer : ActiveDirectoryGroup_Id_Comparer
{
}

/// <summary>
/// Identifies groups by their combined domain and group name, ignoring case.
/// </summary>
public class ActiveDirectoryGroup_DomainGroupNameComparer : IEqualityComparer<ActiveDirectoryGroup>
{
    public bool Equals(ActiveDirectoryGroup x, ActiveDirectoryGroup y)
    {
        //Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y)) return true;

        //Check whether any of the compared objects is null.
        if (x == null || y == null) return false;

        // A missing Domain or Name still yields a string with a backslash, so two groups missing
        // both compare equal.
        return string.Compare(x.DomainGroupName, y.DomainGroupName, true) == 0;
    }

    /// <summary>
    /// Case-insensitive hash, so names differing only in case hash alike, as Equals requires.
    /// </summary>
    public int GetHashCode(ActiveDirectoryGroup activeDirectoryGroup)
    {
        return StringComparer.CurrentCultureIgnoreCase.GetHashCode(activeDirectoryGroup.DomainGroupName);
    }
}

/// <summary>
/// Detects changes in name, description and role names.
/// </summary>
public class ActiveDirectoryGroup_DataComparer : IEqualityComparer<ActiveDirectoryGroup>
{
    public bool Equals(ActiveDirectoryGroup x, ActiveDirectoryGroup y)
    {
        //Check whether the compared objects reference the same data.
        if (ReferenceEquals(x, y)) return true;

        //Check whether any of the compared objects is null.
        if (x == null || y == null) return false;

        // Case-sensitive, so a change in case alone counts as a change.
        if (string.Compare(x.Name, y.Name, false) != 0) return false;
        if (string.Compare(x.Description, y.Description, false) != 0) return false;

        // Roles are compared as sets by name, so order and repeated names do not matter.
        if (y.Roles != null
            && x.Roles != null)
        {
            var roleComparer = new Role_NameComparer();

            var differenceFromXToY = x.Roles.Except(y.Roles, roleComparer);
            var differenceFromYToX = y.Roles.Except(x.Roles, roleComparer);

            if (differenceFromXToY.Count() > 0) return false;
            if (differenceFromYToX.Count() > 0) return false;
        }
        else
        {
            // A null role collection differs from a non-null one, even an empty one.
            if (x.Roles == null
                && y.Roles != null) return false;
            if (y.Roles == null
                && x.Roles != null) return false;
        }

        return true;
    }

    /// <summary>
    /// Builds the hash from the name and description only, so it does not depend on roles or domain.
    /// </summary>
    public int GetHashCode(ActiveDirectoryGroup obj)
    {
        // Create hashcode for the arguments

        var objectToCompare = obj.Name + obj.Description;

        var hashCode = objectToCompare.GetHashCode();
        return hashCode;
    }
}
