using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Monitor view row of the MessageViewSet table.
/// </summary>
public class MonitorView
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public int MessageViewType { get; set; }

    public bool Persist { get; set; }

    public DateTime Created { get; set; }
}
