namespace Gallerel.Agent.Database.Services;

/// <summary>
/// sys.databases.state; the numbers are SQL Server's.
/// </summary>
public enum DatabaseState : byte
{
    Online = 0,
    Restoring = 1,
    Recovering = 2,
    RecoveryPending = 3,
    Suspect = 4,
    Emergency = 5,
    Offline = 6,
    Copying = 7,
    OfflineSecondary = 10
}

/// <summary>
/// sys.database_files.state; the numbers are SQL Server's.
/// </summary>
public enum DatabaseFileState : byte
{
    Online = 0,
    Restoring = 1,
    Recovering = 2,
    RecoveryPending = 3,
    Suspect = 4,
    Offline = 6,
    Defunct = 7
}

/// <summary>
/// SSISDB catalog.executions.status; the numbers are the catalog's.
/// </summary>
public enum SSISExecutionStatus
{
    Created = 1,
    Running = 2,
    Canceled = 3,
    Failed = 4,
    Pending = 5,
    EndedUnexpectedly = 6,
    Succeeded = 7,
    Stopping = 8,
    Completed = 9
}
