namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Models;

using System.Collections.Generic;
using Gallerel.Agent.Database.Services;

/// <summary>
/// Backup results for one collection pass, plus the backups that could not be evaluated and why.
/// </summary>
public class SqlServerBackupData
{
    /// <summary>
    /// Search backups
    /// </summary>
    public List<BackupState> Backups { get; set; } = new List<BackupState>();

    /// <summary>
    /// Unavailable resources with errors
    /// </summary>
    public List<UnavailableResourceData> UnavailableSpecificResources { get; set; } = new List<UnavailableResourceData>();
}

/// <summary>
/// Job results for one collection pass; jobs that could not be read go to
/// UnavailableSpecificResources instead of Jobs.
/// </summary>
public class SqlServerJobData
{
    /// <summary>
    /// Produce results from jobs
    /// </summary>
    public List<JobState> Jobs { get; set; } = new List<JobState>();

    /// <summary>
    /// Unavailable resources with errors
    /// </summary>
    public List<UnavailableResourceData> UnavailableSpecificResources { get; set; } = new List<UnavailableResourceData>();

    /// <summary>
    /// Indicates if there are any job execution errors
    /// </summary>
    public bool HasJobErrors { get; set; } = false;
}

/// <summary>
/// Blocking summary for one pass; MaxLockWaitTime stays null when no blocking connection was seen,
/// which differs from a wait of zero seconds.
/// </summary>
public class SqlServerLockData
{
    /// <summary>
    /// The longest lock time in seconds for any blocking connection
    /// </summary>
    public int? MaxLockWaitTime { get; set; } = null;
    
    /// <summary>
    /// Indicates if there are any blocking errors
    /// </summary>
    public bool HasBlockingErrors { get; set; } = false;
}

/// <summary>
/// Service results for one pass, with a single flag for any service status error.
/// </summary>
public class SqlServerServiceData
{
    /// <summary>
    /// Produce results from services
    /// </summary>
    public List<ServiceState> Services { get; set; } = new List<ServiceState>();

    /// <summary>
    /// Indicates if there are any service status errors
    /// </summary>
    public bool HasServiceErrors { get; set; } = false;
}

/// <summary>
/// Database size results for one pass; databases that could not be measured are listed separately
/// with their error text.
/// </summary>
public class SqlServerSizeCheckData
{
    /// <summary>
    /// Search available databases
    /// </summary>
    public List<SqlDatabaseState> Databases { get; set; } = new List<SqlDatabaseState>();

    /// <summary>
    /// Unavailable resources with errors
    /// </summary>
    public List<UnavailableResourceData> UnavailableSpecificResources { get; set; } = new List<UnavailableResourceData>();

    /// <summary>
    /// Indicates if there are any database size errors
    /// </summary>
    public bool HasDatabaseErrors { get; set; } = false;
}

/// <summary>
/// SSIS state for one pass; SSIS may be null when nothing was collected, while the unavailable list
/// is never null by default.
/// </summary>
public class SqlServerSSISData
{
    /// <summary>
    /// SSIS Data
    /// </summary>
    public SSISState SSIS { get; set; }

    /// <summary>
    /// Unavailable resources with errors
    /// </summary>
    public List<UnavailableSsisResourceData> UnavailableSpecificResources { get; set; } = new List<UnavailableSsisResourceData>();
}

/// <summary>
/// Describes a resource that could not be evaluated, carrying the error in LogText so it can be
/// reported without a result.
/// </summary>
public class UnavailableResourceData
{
    /// <summary>
    /// Model name {Schema}-{Name}
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Optional description
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Error message
    /// </summary>
    public string LogText { get; set; } = string.Empty;
}

/// <summary>
/// Like UnavailableResourceData but for SSIS, where the name is built from folder, project and
/// optionally package, and IsProject tells which form applies.
/// </summary>
public class UnavailableSsisResourceData
{
    /// <summary>
    /// Model name {FolderName}-{ProjectName}-{PackageName} or {FolderName}-{ProjectName}
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The folder name for the project
    /// </summary>
    public string FolderName { get; set; } = string.Empty;

    /// <summary>
    /// The project name for the project. if IsProject is true this is the internal project name for the PROJECT.
    /// </summary>
    public string ProjectName { get; set; } = string.Empty;

    /// <summary>
    /// If this data represents a PROJECT
    /// </summary>
    public bool IsProject { get; set; }

    /// <summary>
    /// Optional description
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Error message
    /// </summary>
    public string LogText { get; set; } = string.Empty;
}
