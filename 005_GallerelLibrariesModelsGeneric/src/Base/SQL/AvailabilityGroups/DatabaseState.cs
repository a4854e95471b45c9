namespace Gallerel.Libraries.Models.Generic.Base.SQL.AvailabilityGroups;

// https://learn.microsoft.com/en-us/sql/t-sql/statements/alter-database-transact-sql?view=sql-server-ver16#database_state--n
public enum DatabaseState : byte
{
    /// <summary>
    /// Values run 0 to 6 in order, so the order must be kept.
    /// </summary>
    Online, // The database is accessible and updateable.
    Restoring, // One or more files of the primary filegroup are being restored, or one or more secondary files are being restored offline. The database is unavailable.
    Recovering, // The database is being recovered. The recovering process is a transient state. The database will automatically become online if the recovery succeeds. If the recovery fails, the database will become suspect. The database is unavailable.
    /// <summary>
    /// Needs user action; the database is not damaged.
    /// </summary>
    RecoveryPending, // SQL Server has encountered a resource-related error during recovery. The database isn't damaged, but files may be missing or system-resource constraints may be preventing it from starting. The database is unavailable. Further action by the user is required.
    Suspect, // At least the primary filegroup is suspect and may be damaged. The database can't be recovered during startup of SQL Server. The database is unavailable. Further action by the user is required.
    /// <summary>
    /// Read-only, single-user and sysadmin-only access.
    /// </summary>
    Emergency, // The database has been placed in emergency mode and is in single-user mode. The database may be repaired or restored. The database is marked as READ_ONLY, logging is disabled, and access is limited to members of the sysadmin fixed server role. EMERGENCY is primarily used for troubleshooting purposes. For example, a database marked as suspect can be set to the EMERGENCY state. This could permit the system administrator read-only access to the database. Only members of the sysadmin fixed server role can set a database to the EMERGENCY state.
    /// <summary>
    /// Set and cleared only by explicit user action.
    /// </summary>
    Offline // The database is unavailable. A database becomes offline by explicit user action and remains offline until additional user action is taken. For example, the database may be taken offline in order to move a file to a new disk. The database is then brought back online after the move has been completed.
}
