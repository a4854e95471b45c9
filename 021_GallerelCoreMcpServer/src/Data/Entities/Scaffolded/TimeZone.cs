using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Time zone of metric values.
/// </summary>
public class TimeZone
{
    public int TimeZoneId { get; set; }
}
