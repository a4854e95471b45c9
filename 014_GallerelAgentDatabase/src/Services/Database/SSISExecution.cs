/*
 * Holds one SSIS execution record: package name, object type and id, created, start and end times,
 * status and ProjectVersionLsn.
 */
namespace Gallerel.Agent.Database.Services.Database;

public class SSISExecution
{
    public long ExecutionId { get; set; }

    public string PackageName { get; set; } = string.Empty;

    public SSISObjectType ObjectType { get; set; }

    public long ObjectId { get; set; }

    public DateTimeOffset CreatedTime { get; set; }

    public DateTimeOffset StartTime { get; set; }

    public DateTimeOffset EndTime { get; set; }

    public SSISExecutionStatus Status { get; set; }

    public long ProjectVersionLsn { get; set; }
}
