/*
 * Links a Role to an ActiveDirectoryGroup by their two int ids. It records who created the link
 * and when, and holds a byte-array Timestamp, but it has no Changed fields.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class ActiveDirectoryGroupsInRole
{
    public int RoleId { get; set; }

    public int ActiveDirectoryGroupId { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual ActiveDirectoryGroup ActiveDirectoryGroup { get; set; } = null!;

    public virtual Role Role { get; set; } = null!;
}
