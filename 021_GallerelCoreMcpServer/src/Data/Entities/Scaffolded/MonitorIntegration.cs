using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Integration row of the IntegrationSet table that monitor views link to.
/// </summary>
public class MonitorIntegration
{
    public int Id { get; set; }

    public string Name { get; set; } = null!;

    public int Direction { get; set; }
}
