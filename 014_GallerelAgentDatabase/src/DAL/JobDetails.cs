/*
 * Holds one job's name, description, category, owner and enabled and running flags, plus its
 * current and last run timings.
 */
using System;

namespace Gallerel.Agent.Database.DAL;

public class JobDetails
{
    public Guid JobId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string Category { get; set; } = string.Empty;

    public string Owner { get; set; } = string.Empty;

    public bool Enabled { get; set; }

    public bool IsRunning { get; set; }

    /// <summary>
    /// The run timing and status fields are nullable, so a row without values maps to null instead
    /// of a default number or date.
    /// </summary>
    public DateTime? StartExecutionTime { get; set; }

    public int? CurrentRunDuration { get; set; }

    public int? LastRunStatus { get; set; }

    public DateTime? LastRunTime { get; set; }

    public int? LastRunDuration { get; set; }

    public DateTime Created { get; set; }

    public DateTime Modified { get; set; }
}
