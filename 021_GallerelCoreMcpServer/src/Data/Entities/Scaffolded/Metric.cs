/*
 * Defines a named metric with integer codes for its interval types and its data type. Recorded
 * readings live in MetricValues, and its links to log points live in MetricsInLogPoints.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class Metric
{
    public int MetricId { get; set; }

    public string Name { get; set; } = null!;

    /// <summary>
    /// Named in the plural, while each MetricValue stores a single MetricIntervalType int.
    /// </summary>
    public int MetricIntervalTypes { get; set; }

    public int MetricDataType { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }

    public virtual ICollection<MetricValue> MetricValues { get; set; } = new List<MetricValue>();

    public virtual ICollection<MetricsInLogPoint> MetricsInLogPoints { get; set; } = new List<MetricsInLogPoint>();
}
