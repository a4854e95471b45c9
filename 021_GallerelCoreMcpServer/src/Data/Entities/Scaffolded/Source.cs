/*
 * Entity for a monitoring source row; IsAlive and LastPing are nullable, while IsDeleted and
 * Created are always set.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Monitoring source of a monitor agent.
/// </summary>
public class Source
{
    public int SourceId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsDeleted { get; set; }

    public bool? IsAlive { get; set; }

    public DateTime? LastPing { get; set; }

    /// <summary>
    /// AgentType, Environment and Version are free-text strings and may each be null.
    /// </summary>
    public string? AgentType { get; set; }

    public string? Environment { get; set; }

    public string? Version { get; set; }

    public DateTime Created { get; set; }
}
