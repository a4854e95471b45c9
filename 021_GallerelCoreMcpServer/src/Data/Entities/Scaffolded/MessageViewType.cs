using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Kind of message view.
/// </summary>
public class MessageViewType
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;
}
