using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// User of the product.
/// </summary>
public class User
{
    public int UserId { get; set; }

    public string Username { get; set; } = null!;

    public int? RoleId { get; set; }
}
