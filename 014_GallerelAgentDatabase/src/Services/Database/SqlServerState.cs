using Gallerel.Agent.Database.Settings.Database;

namespace Gallerel.Agent.Database.Services.Database;

/// <summary> 
/// Container for carrying all the information we get from the SQL Server monitoring. 
/// </summary> 
public class SqlServerState
{
    public bool IsConnectionAvailable { get; set; }

    public string IsConnectionAvailableLogText { get; set; } = string.Empty;

    /// <summary>
    /// Server total, the longest processs waiting for something.
    /// </summary>
    public int? MaxLockWaitTime { get; set; }

    public List<BackupState> Backups { get; set; } = [];

    public List<SqlDatabaseState> Databases { get; set; } = [];

    public List<ServiceState> Services { get; set; } = [];

    public List<JobState> Jobs { get; set; } = [];

    /// <summary>
    /// No initializer, so this stays null until SSIS state is collected.
    /// </summary>
    public SSISState SSIS { get; set; }

    public List<SqlStatementResult> SqlStatements { get; set; } = [];

    /// <summary>
    /// These flags default to false and are set only by whoever fills the state.
    /// </summary>
    public bool HasJobErrors { get; set; }

    public bool HasDatabaseErrors { get; set; }

    public bool HasServiceErrors { get; set; }

    public bool HasBlockingErrors { get; set; }
}
