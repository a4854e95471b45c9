using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Links a user notification to a role.
/// </summary>
public class UserNotificationsInRole
{
    public int RoleId { get; set; }

    public int UserNotificationId { get; set; }
}
