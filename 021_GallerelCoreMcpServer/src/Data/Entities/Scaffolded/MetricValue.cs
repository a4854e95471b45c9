/*
 * Holds one stored reading of a metric, keyed by a Guid, for an interval type and a point in time,
 * with the value kept as raw bytes and an optional time zone.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class MetricValue
{
    public Guid MetricValueId { get; set; }

    public int MetricId { get; set; }

    public int? TimeZoneId { get; set; }

    public int MetricIntervalType { get; set; }

    public DateTime DateTime { get; set; }

    public byte[] Value { get; set; } = null!;

    public byte[]? Timestamp { get; set; }

    public virtual Metric Metric { get; set; } = null!;

    public virtual TimeZone? TimeZone { get; set; }
}
