/*
 * Job outcome codes run from 0 to 4, and the default value 0 reads as Failed rather than unset.
 */
namespace Gallerel.Agent.Database.Services;

public enum JobStatus
{
    Failed = 0,
    Succeeded = 1,
    Retry = 2,
    Canceled = 3,
    InProgress = 4
}
