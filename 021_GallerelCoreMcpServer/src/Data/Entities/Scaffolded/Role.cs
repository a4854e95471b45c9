/*
 * Holds a named role with active and deleted flags and audit fields. Users, Active Directory
 * groups, user notifications and message views join it through link entities, and its permissions
 * refer to it directly.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class Role
{
    public int RoleId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual ICollection<ActiveDirectoryGroupsInRole> ActiveDirectoryGroupsInRoles { get; set; } = new List<ActiveDirectoryGroupsInRole>();

    /// <summary>
    /// Permissions point here through their nullable RoleId, so this list holds only permissions
    /// whose RoleId is set to this role.
    /// </summary>
    public virtual ICollection<Permission> Permissions { get; set; } = new List<Permission>();

    public virtual ICollection<RolesInMessageView> RolesInMessageViews { get; set; } = new List<RolesInMessageView>();

    public virtual ICollection<UserNotificationsInRole> UserNotificationsInRoles { get; set; } = new List<UserNotificationsInRole>();

    public virtual ICollection<UsersInRole> UsersInRoles { get; set; } = new List<UsersInRole>();
}
