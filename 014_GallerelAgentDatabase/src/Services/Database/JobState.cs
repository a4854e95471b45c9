/*
 * Describes one job's definition and run state: enabled flag, current run window and duration,
 * last run outcome and time, and a nested consecutive-failure record.
 */
namespace Gallerel.Agent.Database.Services.Database;

public class JobState
{
    public Guid JobId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; }

    public bool Enabled { get; set; }

    public DateTime? StartExecutionTime { get; set; }

    public DateTime? StopExecutionTime { get; set; }

    public bool IsRunning { get; set; }

    public int? CurrentRunDuration { get; set; }

    public JobStatus? LastRunStatus { get; set; }

    public DateTime? LastRunTime { get; set; }

    public int? LastRunDuration { get; set; }

    public JobConsecutiveFails ConsecutiveFails { get; set; }
}
