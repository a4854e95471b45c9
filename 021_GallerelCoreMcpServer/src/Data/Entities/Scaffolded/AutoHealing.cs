/*
 * Describes an action, identified by a Guid and a display name, that is tied to one Resource and a
 * status code. It holds attempt counts, a time interval, the last attempt time, an optional
 * filter, a state, a result message and audit fields.
 */
using System;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class AutoHealing
{
    public int AutoHealingId { get; set; }

    public int ResourceId { get; set; }

    public int StatusCode { get; set; }

    public Guid Action { get; set; }

    public string ActionDisplayName { get; set; } = null!;

    /// <summary>
    /// Attempts and UsedAttempts are independent ints; nothing in this class keeps UsedAttempts
    /// within Attempts.
    /// </summary>
    public int Attempts { get; set; }

    /// <summary>
    /// This is an int, not the TimeInterval entity type used elsewhere in this namespace.
    /// </summary>
    public int TimeInterval { get; set; }

    public int UsedAttempts { get; set; }

    public DateTime? LastAttempt { get; set; }

    public string? Filter { get; set; }

    public int State { get; set; }

    public string? ResultMessage { get; set; }

    public bool PostponeAlerts { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] TimeStamp { get; set; } = null!;

    public virtual Resource Resource { get; set; } = null!;
}
