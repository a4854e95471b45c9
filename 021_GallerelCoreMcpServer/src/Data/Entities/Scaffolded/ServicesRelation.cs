using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Directed relation from a sending service to a receiving service, once within and once across systems.
/// </summary>
public class ServicesRelation
{
    public int SendServiceId { get; set; }

    public int ReceiveServiceId { get; set; }

    public bool WithinSystem { get; set; }

    public string CreatedBy { get; set; } = null!;

    public string? ChangedBy { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual Service SendService { get; set; } = null!;

    public virtual Service ReceiveService { get; set; } = null!;
}
