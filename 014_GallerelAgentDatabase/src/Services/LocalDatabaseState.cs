/*
 * Plain state models describe a SQL Server instance: databases and their files, backups, services,
 * jobs, blocking sessions and SSIS catalog folders, projects, packages and failed executions.
 * SqlServerState is the root, holding lists of the other types and alert flags that callers fill
 * and read. The size properties on SqlDatabaseState build display strings from DatabaseFileSize
 * page counts. SQL and SSIS_SQL hand out statement text, either as inline strings or loaded by
 * AgentHelper.GetString by resource name from the executing assembly. Each of the two classes
 * keeps its own static cache of loaded text, keyed by file name with a five-minute expiration. No
 * code here runs a query.
 */
using System.Reflection;
using LazyCache;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Database.Utilities;

namespace Gallerel.Agent.Database.Services;

#region DbInformation

/// <summary>
/// Sql Server databases state.
/// </summary>
public class SqlServerState
{
  #region Instance and Locks
  public bool IsConnectionAvailable { get; set; }
  public string IsConnectionAvailableLogText { get; set; } = string.Empty;
  /// <summary>
  /// Nullable, which fits GetMaxLockWaitTime: MAX over no blocked requests returns NULL rather than
  /// zero.
  /// </summary>
  public int? MaxLockWaitTime { get; set; }
  #endregion

  #region Backups
  /// <summary>
  /// The list properties start as empty lists rather than null, so callers can add to them or
  /// enumerate them without a null check.
  /// </summary>
  public List<BackupState> Backups { get; set; } = new List<BackupState>();
  #endregion

  public List<SqlDatabaseState> Databases { get; set; } = new List<SqlDatabaseState>();

  #region Services
  public List<ServiceState> Services { get; set; } = new List<ServiceState>();
  #endregion


  #region Jobs
  public List<JobState> Jobs { get; set; } = new List<JobState>();
  #endregion

  #region SSIS
  /// <summary>
  /// Unlike the lists, this can be null when no SSIS state has been assigned.
  /// </summary>
  public SSISState? SSIS { get; set; }
  #endregion

  /// <summary>
  /// Results from any registered SQL monitor statements.
  /// </summary>
  public List<SqlStatementResult> SqlStatements { get; set; } = new List<SqlStatementResult>();

  #region Alerts
  /// <summary>
  /// These flags are plain setters, and nothing in this class derives them from the lists above.
  /// </summary>
  public bool HasJobErrors { get; set; }
  public bool HasDatabaseErrors { get; set; }
  public bool HasServiceErrors { get; set; }
  public bool HasBlockingErrors { get; set; }
  #endregion
}

/// <summary>
/// Databse backup state.
/// </summary>
public class BackupState
{
  public string Name { get; set; } = string.Empty;
  public DateTime Created { get; set; }
  public DateTime? LastBackupDateTime { get; set; }
  public string LastBackup
  {
    get
    {
      // Null and DateTime.MinValue both mean no backup and give an empty string. The value is not
      // converted to UTC, and the trailing Z is a literal character added to whatever time is
      // stored.
      return LastBackupDateTime == null || LastBackupDateTime == DateTime.MinValue ? string.Empty : LastBackupDateTime.Value.ToString("yyyy-MM-dd HH:mm:ss.fffZ");
    }
  }
  public string LastBackupTimeUTC
  {
    get
    {
      // Uses the default, culture-dependent DateTime formatting after the "UTC: " prefix, again
      // with no conversion. The same null and MinValue rule gives an empty string.
      return LastBackupDateTime == null || LastBackupDateTime == DateTime.MinValue ? string.Empty : $"UTC: {LastBackupDateTime}";
    }
  }
  /// <summary>
  /// Neither formatted property uses this value.
  /// </summary>
  public short? TimeZone { get; set; }
}

/// <summary>
/// Database state information.
/// </summary>
public class SqlDatabaseState
{
  public string Name { get; set; } = string.Empty;
  public int DatabaseId { get; set; }
  public List<DatabaseFileSize> Files { get; set; } = new List<DatabaseFileSize>();
  public string? Collation { get; set; }
  public int CompatibilityLevel { get; set; }
  public DatabaseRecoveryModel RecoveryModel { get; set; }
  public DatabaseState State { get; set; }
  public bool IsAutoShrinkOn { get; set; }
  public string UsedSpace
  {
    get
    {
      // A null list and a list with no row files both fall through to "N/A", so a database with
      // only log files shows "N/A" here.
      if (Files != null)
      {
        if (Files.Where(f => f.Type == DatabaseFileType.Rows).Count() > 0)
        {
          // Pages are 8 KB, so 128 pages make 1 MB. Pages are summed over all files before the
          // integer division: files of 1280 and 200 pages give 1480 / 128 = 11 MB.
          long size = Files.Where(f => f.Type == DatabaseFileType.Rows).Sum(f => (long)f.SizeInPages) / 128;
          return $"{size} MB";
        }
      }

      return "N/A";
    }
  }

  public string UsedSpaceTitle
  {
    get
    {
      if (Files != null)
      {
        if (Files.Where(f => f.Type == DatabaseFileType.Rows).Count() > 0)
        {
          long size = Files.Where(f => f.Type == DatabaseFileType.Rows).Sum(f => (long)f.SizeInPages) / 128;
          // Bytes come from the MB value after it has been truncated, so the result is always a
          // whole number of megabytes: 1480 pages give 11 MB and 11534336, not 1480 × 8192 =
          // 12124160.
          double sizeInBytes = size * 1024d * 1024d;
          return $"{sizeInBytes}";
        }
      }

      return "N/A";
    }
  }

  public string UsedSpaceLog
  {
    get
    {
      if (Files != null)
      {
        if (Files.Where(f => f.Type == DatabaseFileType.Log).Count() > 0)
        {
          // Same summing as UsedSpace, applied only to log files.
          long size = Files.Where(f => f.Type == DatabaseFileType.Log).Sum(f => (long)f.SizeInPages) / 128;
          return $"{size} MB";
        }
      }

      return "N/A";
    }
  }

  public string UsedSpaceLogTitle
  {
    get
    {
      if (Files != null)
      {
        if (Files.Where(f => f.Type == DatabaseFileType.Log).Count() > 0)
        {
          // Same truncation as UsedSpaceTitle, applied to log files only.
          long size = Files.Where(f => f.Type == DatabaseFileType.Log).Sum(f => (long)f.SizeInPages) / 128;
          double sizeInBytes = size * 1024d * 1024d;
          return $"{sizeInBytes}";
        }
      }

      return "N/A";
    }
  }
}

/// <summary>
/// Database file size values.
/// </summary>
public class DatabaseFileSize
{
  public DatabaseFileSize()
  {
  }

  public int FileId { get; set; }
  public string Name { get; } = string.Empty;
  public DatabaseFileType Type { get; set; }
  public DatabaseFileState State { get; set; }
  /// <summary>
  /// The size of the file in pages.
  /// </summary>
  public int SizeInPages { get; set; }
  /// <summary>
  /// The maximum size of the file in pages. -1 means unlimited.
  /// </summary>
  public int MaxSizeInPages { get; set; }
  /// <summary>
  /// The growth value in pages.
  /// </summary>
  public int Growth { get; set; }
  /// <summary>
  /// Is the <see cref="Growth"/> setting in percent?
  /// </summary>
  public bool IsPercentGrowth { get; set; }
}

/// <summary>
/// SQL Server service state information.
/// </summary>
public class ServiceState
{
  public string Name { get; set; } = string.Empty;
  /// <summary>
  /// Nullable, so a service whose status was not read can be told apart from any ServiceStatus
  /// value.
  /// </summary>
  public ServiceStatus? Status { get; set; }
}

/// <summary>
/// SQL Server job state information.
/// </summary>
public class JobState
{
  public Guid JobId { get; set; }
  public string Name { get; set; } = string.Empty;

  #region Job details
  public string? Description { get; set; }
  public bool Enabled { get; set; }
  public DateTime? StartExecutionTime { get; set; }
  public DateTime? StopExecutionTime { get; set; }
  public bool IsRunning { get; set; }
  public int? CurrentRunDuration { get; set; }
  public JobStatus? LastRunStatus { get; set; }
  public DateTime? LastRunTime { get; set; }
  public int? LastRunDuration { get; set; }
  /// <summary>
  /// Carries its own JobId, so it can be matched back to its job by id.
  /// </summary>
  public JobConsecutiveFails? ConsecutiveFails { get; set; }
  #endregion
}

/// <summary>
/// Consecutive failing jobs state.
/// </summary>
public class JobConsecutiveFails
{
  public Guid JobId { get; set; }
  public int ConsecutiveFails { get; set; }
}

/// <summary>
/// SQL SERVER lock information.
/// </summary>
public class SPIDLock
{
  /// <summary>
  /// Session ID.
  /// </summary>
  public int SPID { get; set; }
  /// <summary>
  /// Blocked by Session ID.
  /// </summary>
  public int BlockedBy { get; set; }
  /// <summary>
  /// Start time of the Session ID.
  /// </summary>
  public DateTime StartTime { get; set; }
  /// <summary>
  /// Request status.
  /// </summary>
  public string? Status { get; set; }
  /// <summary>
  /// Request command.
  /// </summary>
  public string? Command { get; set; }
  /// <summary>
  /// Database ID.
  /// </summary>
  public int DatabaseId { get; set; }
  /// <summary>
  /// Database name.
  /// </summary>
  public string? DatabaseName { get; set; }
  /// <summary>
  /// Duration time in milliseconds that the Session ID has been running.
  /// </summary>
  public int WaitTime { get; set; }
  /// <summary>
  /// Current wait type.
  /// </summary>
  public string? WaitType { get; set; }
  /// <summary>
  /// Last wait type.
  /// </summary>
  public string? LastWaitType { get; set; }
}
#endregion

/// <summary>
/// SSIS details.
/// </summary>
public class SSISState
{

  public bool IsConnectionAvailable { get; set; }
  /// <summary>
  /// Keeps the exception object itself, not just a message, when the connection check fails.
  /// </summary>
  public Exception? ConnectionException { get; set; }
  /// <summary>
  /// SSIS details nest three levels: folders hold projects, and projects hold packages.
  /// </summary>
  public List<SSISFolder> Folders { get; set; } = new List<SSISFolder>();
  public List<SSISExecution> FailedExecutions { get; set; } = new List<SSISExecution>();
}

/// <summary>
/// SSIS Folder details.
/// </summary>
public class SSISFolder
{
  public long FolderId { get; set; }
  public string Name { get; set; } = string.Empty;
  public string? Description { get; set; }
  public List<SSISProjectInfo> Projects { get; set; } = new List<SSISProjectInfo>();
}

/// <summary>
/// SSIS project state information.
/// </summary>
public class SSISProjectInfo
{
  public long ProjectId { get; set; }
  public string Name { get; set; } = string.Empty;
  public string? Description { get; set; }
  /// <summary>
  /// SSISExecution carries the same kind of value, so an execution can be related to a project
  /// version through it.
  /// </summary>
  public long ProjectVersionLsn { get; set; }
  public List<SSISPackageInfo> Packages { get; set; } = new List<SSISPackageInfo>();
}

/// <summary>
/// SSIS package state information.
/// </summary>
public class SSISPackageInfo
{
  public long PackageId { get; set; }
  public string Name { get; set; } = string.Empty;
  public string? Description { get; set; }
  public bool EntryPoint { get; set; }
}

/// <summary>
/// SSIS execution details.
/// </summary>
public class SSISExecution
{
  public long ExecutionId { get; set; }
  public string PackageName { get; set; } = string.Empty;
  public SSISObjectType ObjectType { get; set; }
  public long ObjectId { get; set; }
  /// <summary>
  /// These times are DateTimeOffset, unlike the DateTime values in the job and backup types.
  /// </summary>
  public DateTimeOffset CreatedTime { get; set; }
  public DateTimeOffset StartTime { get; set; }
  public DateTimeOffset EndTime { get; set; }
  public SSISExecutionStatus Status { get; set; }
  public long ProjectVersionLsn { get; set; }
}

/// <summary>
/// Database connection information.
/// </summary>
public class DatabaseConnection
{
  public string Server { get; set; } = string.Empty;
  public string Database { get; set; } = string.Empty;
  public string ProcessingHost { get; set; } = string.Empty;
}

/// <summary>
/// SQL Statements.
/// </summary>
internal static class SQL
{
  /// <summary>
  /// Static, so one cache is shared by every caller in the process. It is separate from the
  /// SSIS_SQL cache, so a file name used in both classes would be loaded once per class.
  /// </summary>
  private static readonly LazyCache.IAppCache _statementCache = new LazyCache.CachingService();
  private static readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(5);

  /// <summary>
  /// GetOrAdd runs the loader only when the file name is not cached, and the result is then kept
  /// for five minutes. Concurrent callers on a miss share a single loader call. The file name is
  /// appended to the resource prefix, so "Jobs_List.sql" is looked up as
  /// "Gallerel.Agent.Database.Statements.Jobs_List.sql".
  /// </summary>
  internal static string GetSqlStatement(string sqlStatement)
  {
    return _statementCache.GetOrAdd(sqlStatement,
        () => AgentHelper.GetString($"Gallerel.Agent.Database.Statements.{sqlStatement}", Assembly.GetExecutingAssembly()),
        _cacheExpiration);
  }

  /// <summary>
  /// These are getters, so each access goes through the cache again. The inline-string properties
  /// below skip the cache and return their literal directly.
  /// </summary>
  public static string ListBackupsState => GetSqlStatement("SQL_Backups.sql");
  public static string GetMaxLockWaitTime => "SELECT MAX([wait_time]) AS [WaitTime] FROM [sys].[dm_exec_requests] WHERE blocking_session_id IS NOT NULL AND blocking_session_id <> 0;";
  public static string ListJobs => GetSqlStatement("Jobs_List.sql");
  public static string NumberOfConsecutiveFails => GetSqlStatement("Job_NumberOfConsecutiveFails.sql");
  public static string ListFailedJobDetails => GetSqlStatement("FaildRunDetailsByJobName.sql");
  public static string GetBackupLastTaken => GetSqlStatement("SQL_BackupLastTaken.sql");
  public static string GetJobId => "SELECT [job_id] FROM msdb.dbo.sysjobs WHERE [name] = @jobName";
  public static string GetJobDetails => GetSqlStatement("Job_Details_Get.sql");
  public static string GetJobSchedules => "EXEC [msdb].[dbo].[sp_help_jobschedule] @job_id = @jobId";
  public static string GetJobSteps => GetSqlStatement("Job_Steps.sql");
  public static string StartJobAtStep => "EXEC [msdb].[dbo].[sp_start_job] @job_id=@jobId, @step_name=@stepName";
  public static string StartJob => "EXEC [msdb].[dbo].[sp_start_job] @job_id=@jobId";
  public static string JobHistoryCount => GetSqlStatement("Job_HistoryCount.sql");
  public static string JobHistory => GetSqlStatement("Job_History.sql");
  /// <summary>
  /// The column aliases Name and Status match the property names of ServiceState.
  /// </summary>
  public static string ListServicesState => "SELECT [servicename] AS [Name], [status] AS [Status] FROM [sys].[dm_server_services]";
  /// <summary>
  /// Only requests with a non-null, non-zero blocking session are returned, and each column is
  /// aliased to the matching SPIDLock property name.
  /// </summary>
  public static string ListBlockings => "SELECT [session_id] AS [SPID], [blocking_session_id] AS [BlockedBy], [start_time] AS [StartTime], [status] AS [Status], [command] AS [Command], [database_id] AS [DatabaseId], DB_NAME([database_id]) AS [DatabaseName], [wait_time] AS [WaitTime], [wait_type] AS [WaitType], [last_wait_type] AS [LastWaitType] FROM [sys].[dm_exec_requests] WHERE blocking_session_id IS NOT NULL AND blocking_session_id <> 0;";
  public static string ListDatabasesState => GetSqlStatement("Databases_List.sql");
  public static string GetDatabaseState => GetSqlStatement("Database_Get.sql");
  /// <summary>
  /// A composite format string for the caller to fill in: string.Format with 57 gives "KILL 57".
  /// </summary>
  public static string TerminateServiceProcess => "KILL {0}";
}

/// <summary>
/// Follows the same loading and caching pattern as SQL, but GetSqlStatement is private and the
/// cache belongs only to this class.
/// </summary>
internal static class SSIS_SQL
{
  private static readonly LazyCache.IAppCache _statementCache = new LazyCache.CachingService();
  private static readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(5);

  private static string GetSqlStatement(string sqlStatement)
  {
    return _statementCache.GetOrAdd(sqlStatement,
        () => AgentHelper.GetString($"Gallerel.Agent.Database.Statements.{sqlStatement}", Assembly.GetExecutingAssembly()),
        _cacheExpiration);
  }

  public static string ListFailedExecutions => GetSqlStatement("SSIS_GetFailedExecutions.sql");
  public static string CheckAvailability => GetSqlStatement("SSIS_CheckAvailability.sql");
  public static string GetAllPaths => GetSqlStatement("SSIS_GetAllPaths.sql");
}
