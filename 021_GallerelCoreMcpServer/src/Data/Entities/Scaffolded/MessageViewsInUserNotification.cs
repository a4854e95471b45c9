/*
 * Joins a message view to a user notification by their ids, recording creator, creation time and a
 * timestamp, with navigations to both sides.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class MessageViewsInUserNotification
{
    public int MessageViewId { get; set; }

    public int UserNotificationId { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual MessageView MessageView { get; set; } = null!;

    public virtual UserNotification UserNotification { get; set; } = null!;
}
