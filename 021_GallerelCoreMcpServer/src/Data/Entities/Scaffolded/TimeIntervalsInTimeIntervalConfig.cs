using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Links a time interval to a time interval configuration.
/// </summary>
public class TimeIntervalsInTimeIntervalConfig
{
    public int TimeIntervalId { get; set; }

    public int TimeIntervalConfigId { get; set; }
}
