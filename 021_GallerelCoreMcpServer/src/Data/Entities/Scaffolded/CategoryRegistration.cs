using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Rule that files a client under a monitor view type.
/// </summary>
public class CategoryRegistration
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public int MonitorViewId { get; set; }

    public virtual ClientInformation? Client { get; set; }
}
