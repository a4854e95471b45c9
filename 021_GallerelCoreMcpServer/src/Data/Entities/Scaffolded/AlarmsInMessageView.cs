/*
 * Attaches an Alarm to a MessageView. Each link carries its own trigger type, recurrence flags,
 * last send time and status code, an optional stylesheet override, specific options and five
 * optional TimeInterval links.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class AlarmsInMessageView
{
    public int AlarmId { get; set; }

    public int MessageViewId { get; set; }

    public int AlarmTriggerType { get; set; }

    public bool AllowRecurrence { get; set; }

    public bool TemporarilyDisableRecurrence { get; set; }

    /// <summary>
    /// Each of the five nullable interval ids pairs with the TimeInterval navigation that has the
    /// same prefix. Null means no interval is linked for that case.
    /// </summary>
    public int? OkTimeIntervalId { get; set; }

    public int? WarningTimeIntervalId { get; set; }

    public int? ErrorTimeIntervalId { get; set; }

    public int? UnavailableTimeIntervalId { get; set; }

    public int? SourceErrorTimeIntervalId { get; set; }

    /// <summary>
    /// This is nullable, while LastSentStatusCode is a non-nullable int that starts at 0 on a new
    /// instance.
    /// </summary>
    public DateTime? LastSent { get; set; }

    public int LastSentStatusCode { get; set; }

    public int? SpecificStylesheetId { get; set; }

    public string? SpecificOptions { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual Alarm Alarm { get; set; } = null!;

    public virtual TimeInterval? ErrorTimeInterval { get; set; }

    public virtual MessageView MessageView { get; set; } = null!;

    public virtual TimeInterval? OkTimeInterval { get; set; }

    public virtual TimeInterval? SourceErrorTimeInterval { get; set; }

    public virtual Stylesheet? SpecificStylesheet { get; set; }

    public virtual TimeInterval? UnavailableTimeInterval { get; set; }

    public virtual TimeInterval? WarningTimeInterval { get; set; }
}
