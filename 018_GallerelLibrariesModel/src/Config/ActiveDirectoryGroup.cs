/*
 * Describes a directory group configured in the product: a domain and a group name of at most 256
 * characters each, an optional description and the roles granted to it. The combined DOMAIN\Group
 * name is either built from Domain and Name or set directly, and when it is set directly every
 * read splits the stored text on its backslash. Nested types give the save shape used by the UI,
 * with role references in place of roles, and a reference that carries only the id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Configuration class for Active Directory groups.
/// </summary>
[Serializable]
public class ActiveDirectoryGroup : ConfigActiveDeletedItem
{
    public ActiveDirectoryGroup()
    {
        // New groups start active; IsActive is inherited from the base class.
        IsActive = true;
    }

    public int? ActiveDirectoryGroupId { get; set; }

    /// <summary>
    /// Gets or sets the name of the domain.
    /// </summary>
    /// <value>
    /// The name of the domain.
    /// </value>
    [Required]
    [StringLength(256)]
    public string Domain { get; set; }

    /// <summary>
    /// Gets or sets the name of the Active Directory Group.
    /// </summary>
    /// <value>
    /// The name of the group.
    /// </value>
    [Required]
    [StringLength(256)]
    public string Name { get; set; }

    /// <summary>
    /// Introduce An Active Directory groups to describe how different kind of users use the component or the integration artifact.
    /// ***\Operations
    /// ***\Developers
    /// ***\Sales
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    /// <remarks>
    /// December 21, 2011 : Removed Required as this value is available but is not shown in UI for long descriptions.
    /// </remarks>
    public string Description { get; set; }

    #region Resichters

    public virtual ICollection<Role> Roles { get; set; }

    #endregion Resichters

    #region Non-mapped properties

    /// <summary>
    /// Gets the name of the group.
    /// </summary>
    /// <value>
    /// The name of the group.
    /// </value>
    public virtual string GroupName => !string.IsNullOrEmpty(domainGroupName) && domainGroupName.IndexOf('\\') >= 0
        ? domainGroupName.Split('\\')[1]
        : null;

    /// <summary>
    /// Gets the name of the domain.
    /// </summary>
    /// <value>
    /// The name of the domain.
    /// </value>
    public virtual string DomainName => !string.IsNullOrEmpty(domainGroupName) && domainGroupName.IndexOf('\\') > 0
        ? domainGroupName.Split('\\')[0]
        : null;
    /// <summary>
    /// Raw value from the DomainGroupName setter; once it is non-empty, Domain and Name no longer
    /// influence the combined name.
    /// </summary>
    private string domainGroupName;

    [Required]
    public virtual string DomainGroupName
    {
        // Example: with no raw value, Domain CORP and Name Ops give CORP\Ops. A raw CORP\Ops\Extra
        // reads back as CORP\Ops because only the first two split parts are used. A raw Ops
        // without a backslash makes both parts null and reads back as a lone backslash.
        get
        {
            if (string.IsNullOrEmpty(domainGroupName))
            {
                return Domain + @"\" + Name;
            }

            return DomainName + @"\" + GroupName;
        }
        set => domainGroupName = value;
    }

    #endregion Non-mapped properties

    public override int? GetItemId()
    {
        return ActiveDirectoryGroupId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.ActiveDirectoryGroup;
    }

    /// <summary>
    /// Item model used when saving AD groups from the UI.
    /// </summary>
    public abstract class ApiSave_ActiveDirectoryGroup : ActiveDirectoryGroup
    {
        /// <summary>
        /// Hides the inherited Roles with a collection of Role.Api_Role_Ref; the base Roles remains
        /// a separate property with its own value.
        /// </summary>
        public new ICollection<Role.Api_Role_Ref> Roles { get; set; }

        private new string GroupName { get; }

        private new string DomainName { get; }
    }

    /// <summary>
    /// Ref model
    /// </summary>
    public class Api_ActiveDirectoryGroup_Ref
    {
        /// <summary>
        /// Non-nullable, unlike ActiveDirectoryGroupId on the group itself.
        /// </summary>
        public int ActiveDirectoryGroupId { get; set; }
    }
}
