/*
 * Holds display settings for one integration, which is required: an integer DisplayMode and
 * optional Positions text, with activity and deletion flags. An integration can own several such
 * rows through its IntegrationLandscapes collection.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class IntegrationLandscape
{
    public int IntegrationLandscapeId { get; set; }

    public int IntegrationId { get; set; }

    public int DisplayMode { get; set; }

    public string? Positions { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual Integration Integration { get; set; } = null!;
}
