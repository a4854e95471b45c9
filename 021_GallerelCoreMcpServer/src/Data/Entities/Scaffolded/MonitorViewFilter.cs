using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Filter of a monitor view, a key and a value.
/// </summary>
public class MonitorViewFilter
{
    public int MonitorViewFilterId { get; set; }

    public int MessageViewId { get; set; }

    public virtual MessageView MessageView { get; set; } = null!;

    public string FilterKey { get; set; } = null!;

    public string? FilterValue { get; set; }
}
