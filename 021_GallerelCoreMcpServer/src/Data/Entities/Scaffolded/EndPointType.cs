/*
 * Lookup row naming a kind of endpoint; EndPoints lists each endpoint whose EndPointTypeId points
 * here, and starts as an empty list on a new instance.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class EndPointType
{
    public int EndPointTypeId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<EndPoint> EndPoints { get; set; } = new List<EndPoint>();
}
