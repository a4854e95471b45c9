using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Notification sent to users.
/// </summary>
public class UserNotification
{
    public int UserNotificationId { get; set; }
}
