using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Message raised for a message view.
/// </summary>
public class Message
{
    public int MessageId { get; set; }

    public int MessageViewId { get; set; }

    public string Name { get; set; } = null!;

    public bool AlarmStateChanged { get; set; }
}
