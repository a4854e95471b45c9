/*
 * Plain entity for a business process model row, with separate IsActive and IsDeleted flags and an
 * optional JsonData string.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Business process model.
/// </summary>
public class BPM
{
    public int BPMId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string? JsonData { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public DateTime Created { get; set; }
}
