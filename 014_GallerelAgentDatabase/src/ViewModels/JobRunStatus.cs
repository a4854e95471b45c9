/*
 * Uses the same codes as JobStatus for 0 to 4 and adds Unknown at 5.
 */
namespace Gallerel.Agent.Database.ViewModels;

public enum JobRunStatus
{
    Failed = 0,
    Succeeded = 1,
    Retry = 2,
    Canceled = 3,
    InProgress = 4,
    Unknown = 5
}
