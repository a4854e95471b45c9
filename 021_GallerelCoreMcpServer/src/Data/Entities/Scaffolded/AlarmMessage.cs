using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Alarm message and the alarm type it raises.
/// </summary>
public class AlarmMessage
{
    public int Id { get; set; }

    public int AlarmTypeIdentifier { get; set; }
}
