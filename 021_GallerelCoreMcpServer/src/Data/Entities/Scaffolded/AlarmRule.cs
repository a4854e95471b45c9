using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Alarm rule.
/// </summary>
public class AlarmRule
{
    public Guid Id { get; set; }
}
