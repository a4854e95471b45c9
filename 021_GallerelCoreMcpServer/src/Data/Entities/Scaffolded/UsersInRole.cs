using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Links a user to a role.
/// </summary>
public class UsersInRole
{
    public int RoleId { get; set; }

    public int UserId { get; set; }
}
