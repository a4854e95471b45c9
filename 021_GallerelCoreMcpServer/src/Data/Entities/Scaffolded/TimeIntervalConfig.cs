using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Named set of time intervals.
/// </summary>
public class TimeIntervalConfig
{
    public int TimeIntervalConfigId { get; set; }
}
