/*
 * Holds one allowed or denied permission on an object, given by an int type and an optional id,
 * for an optional role. Permissions form a tree: ParentPermission points up and
 * InverseParentPermission holds the children.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class Permission
{
    public int PermissionId { get; set; }

    public int? ParentPermissionId { get; set; }

    /// <summary>
    /// Nullable, so a permission can exist with no role; Role is null in that case.
    /// </summary>
    public int? RoleId { get; set; }

    public int ObjectType { get; set; }

    public int? ObjectId { get; set; }

    public bool Permitted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual ICollection<Permission> InverseParentPermission { get; set; } = new List<Permission>();

    public virtual Permission? ParentPermission { get; set; }

    public virtual Role? Role { get; set; }
}
