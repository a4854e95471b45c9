using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Condition of an alarm rule on a metadata value.
/// </summary>
public class AlarmRuleMatch
{
    public int Id { get; set; }

    public virtual AlarmRule? AlarmRule { get; set; }

    public int MetadataId { get; set; }

    public string? MatchValue { get; set; }

    public string? MatchOperator { get; set; }
}
