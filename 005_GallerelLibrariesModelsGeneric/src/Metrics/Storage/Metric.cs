using System;
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Base.Time;

namespace Gallerel.Libraries.Models.Generic.Metrics.Storage;

/// <summary>
/// A stored metric: its name, data type and intervals, with the values read for one interval and zoned time.
/// </summary>
public class Metric
{
    public int? MetricId { get; set; }

    public string Name { get; set; }

    public MetricDataTypes MetricDataType { get; set; }

    public MetricIntervalTypes MetricIntervalTypes { get; set; }

    public byte[] Timestamp { get; set; }

    public Dictionary<KeyValuePair<MetricIntervalTypes, ZonedDateTime>, MetricValue> MetricValues { get; set; }
}

/// <summary>
/// One value of a metric, held as bytes in the metric's data type.
/// </summary>
public class MetricValue
{
    public MetricIntervalTypes MetricIntervalType { get; set; }

    public DateTime DateTime { get; set; }

    public int? TimeZoneId { get; set; }

    public byte[] Value { get; set; }
}

/// <summary>
/// A time zone that metric values are stored in.
/// </summary>
public class TimeZone
{
    public int? TimeZoneId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public string UtcOffset { get; set; }
}
