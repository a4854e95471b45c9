/*
 * Joins a log point to a metric by their ids, recording creator, creation time and a timestamp,
 * with navigations to both sides.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class MetricsInLogPoint
{
    public int LogPointId { get; set; }

    public int MetricId { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual LogPoint LogPoint { get; set; } = null!;

    public virtual Metric Metric { get; set; } = null!;
}
