using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Active Directory group whose members take the roles it is linked to.
/// </summary>
public class ActiveDirectoryGroup
{
    public int ActiveDirectoryGroupId { get; set; }

    public string Name { get; set; } = null!;

    public string? Domain { get; set; }

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public string CreatedBy { get; set; } = null!;

    public string? ChangedBy { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual ICollection<ActiveDirectoryGroupsInRole> ActiveDirectoryGroupsInRoles { get; set; } = new List<ActiveDirectoryGroupsInRole>();
}
