/*
 * Records a count and first and last seen times for one required endpoint and an optional message
 * type. Count is a long, and FirstSeen and LastSeen are nullable, so a new point may carry no
 * times. MetricsInLogPoints links metrics to the point through join rows.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class LogPoint
{
    public int LogPointId { get; set; }

    public int EndPointId { get; set; }

    public int? MessageTypeId { get; set; }

    public long Count { get; set; }

    public DateTime? FirstSeen { get; set; }

    public DateTime? LastSeen { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual EndPoint EndPoint { get; set; } = null!;

    public virtual ICollection<MetricsInLogPoint> MetricsInLogPoints { get; set; } = new List<MetricsInLogPoint>();

    public virtual MessageType? MessageType { get; set; }
}
