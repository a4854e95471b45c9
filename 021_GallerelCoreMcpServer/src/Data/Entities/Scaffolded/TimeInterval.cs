/*
 * Entity for a time interval that AlarmsInMessageView rows refer to through five separate foreign
 * keys, one per alarm state.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

/// <summary>
/// Time interval an alarm waits in one state; each state has its own foreign key to it.
/// </summary>
public class TimeInterval
{
    public int TimeIntervalId { get; set; }

    public string? Description { get; set; }

    public string? Old { get; set; }

    /// <summary>
    /// CreatedBy is required, while ChangedBy stays null until set.
    /// </summary>
    public string CreatedBy { get; set; } = null!;

    public string? ChangedBy { get; set; }

    /// <summary>
    /// Each of the five collections holds the rows that use this interval for one state (error, ok,
    /// source error, unavailable, warning), so one interval can appear in several of them.
    /// </summary>
    public virtual ICollection<AlarmsInMessageView> AlarmsInMessageViewErrorTimeIntervals { get; set; } = new List<AlarmsInMessageView>();

    public virtual ICollection<AlarmsInMessageView> AlarmsInMessageViewOkTimeIntervals { get; set; } = new List<AlarmsInMessageView>();

    public virtual ICollection<AlarmsInMessageView> AlarmsInMessageViewSourceErrorTimeIntervals { get; set; } = new List<AlarmsInMessageView>();

    public virtual ICollection<AlarmsInMessageView> AlarmsInMessageViewUnavailableTimeIntervals { get; set; } = new List<AlarmsInMessageView>();

    public virtual ICollection<AlarmsInMessageView> AlarmsInMessageViewWarningTimeIntervals { get; set; } = new List<AlarmsInMessageView>();
}
