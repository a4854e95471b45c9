using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Links a monitor view to an integration, with the resource properties it watches.
/// </summary>
public class MonitorViewInIntegration
{
    public int Id { get; set; }

    public virtual MonitorView MessageView { get; set; } = null!;

    public virtual MonitorIntegration Integration { get; set; } = null!;

    public virtual ICollection<WhenWatchResourceProperty> WhenWatchResourcePropertySet { get; set; } = new List<WhenWatchResourceProperty>();
}
