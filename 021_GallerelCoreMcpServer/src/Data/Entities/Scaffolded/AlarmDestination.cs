using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Alarm sent for a monitor view, with its rule and whether it is resolved.
/// </summary>
public class AlarmDestination
{
    public int Id { get; set; }

    public virtual MessageViewType? MessageViewType { get; set; }

    public int? AlarmMessageId { get; set; }

    public Guid? AlarmRuleId { get; set; }

    public bool Resolved { get; set; }
}
