/*
 * Defines the "Monitor" message type, declared as extending "Log". It carries a resource update
 * interval, a creation duration, an optional AI diagnostics payload and three optional state
 * snapshots, one each for SQL Server, Azure SQL and PostgreSQL. Each snapshot class pairs identity
 * fields and two status flags with per-area data objects for its engine.
 */
using Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring.Models;
using Gallerel.Agent.Database.DataPipelines.PostgreSql.Monitoring.Models;
using Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Database.DataPipelines;

/// <summary>
/// Extends lists "Log", the name that LogUnionType's own MessageType attribute gives it.
/// </summary>
[MessageType("Monitor", Description = "SQL Server, Azure SQL Monitoring tasks", Extends = ["Log"])]
public class MonitorUnionType : UnionTypeBase<SourceType>
{
    // Resource monitoring
    public TimeSpan ResourceUpdateInterval { get; set; }
    public TimeSpan TimeItTookToCreate { get; set; }
    
    /// <summary>
    /// Nullable, so a monitor message may carry no AI diagnostics payload at all.
    /// </summary>
    public AIDiagnosticsUnionType? AIDiagnosticsType { get; set; }

    // State
    public SqlServerFullStateData? SqlServerFullStateData { get; set; }
    public AzureSqlFullStateData? AzureSqlFullStateData { get; set; }
    public PostgreSqlFullStateData? PostgreSqlFullStateData { get; set; }
}

// State objects
public class SqlServerFullStateData
{
    /// <summary>
    /// Both flags default to false, so a fresh snapshot reads as not yet collected and not marked
    /// for deletion.
    /// </summary>
    public bool InitialCollectionComplete { get; set; }
    public bool Delete { get; set; }
    public string ApplicationName { get; set; }
    public string ResourceName { get; set; }
    public string ConnectionString { get; set; }
    /// <summary>
    /// Only the SQL Server snapshot has this field; the Azure SQL and PostgreSQL snapshots lack it.
    /// </summary>
    public string ResourceCategoryType { get; set; }
    /// <summary>
    /// Description is the only string with a default; the other strings stay null until assigned,
    /// despite being declared non-nullable.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// The per-area data objects have no initializers, so each is null until set.
    /// </summary>
    public SqlServerInstanceData SqlServerInstance { get; set; }
    public SqlServerBackupData SqlServerBackup { get; set; }
    public SqlServerJobData SqlServerJob { get; set; }
    public SqlServerLockData SqlServerLock { get; set; }
    public SqlServerServiceData SqlServerService { get; set; }
    public SqlServerSizeCheckData SqlServerSizeCheck { get; set; }
    public SqlServerSSISData SqlServerSSIS { get; set; }
    public SqlServerStatementData SqlServerStatement { get; set; }
}

/// <summary>
/// Same identity and flag fields as the SQL Server snapshot, without ResourceCategoryType, and with
/// three data areas.
/// </summary>
public class AzureSqlFullStateData
{
    public bool InitialCollectionComplete { get; set; }
    public bool Delete { get; set; }
    public string ApplicationName { get; set; }
    public string ResourceName { get; set; }
    public string ConnectionString { get; set; }
    public string Description { get; set; } = string.Empty;

    public AzureSqlInstanceData AzureSqlInstance { get; set; }
    public AzureSqlSizeCheckData AzureSqlSizeCheck { get; set; }
    public AzureSqlStatementData AzureSqlStatement { get; set; }
}

/// <summary>
/// Same identity and flag fields again, with only instance and statement data areas.
/// </summary>
public class PostgreSqlFullStateData
{
    public bool InitialCollectionComplete { get; set; }
    public bool Delete { get; set; }
    public string ApplicationName { get; set; }
    public string ResourceName { get; set; }
    public string ConnectionString { get; set; }
    public string Description { get; set; } = string.Empty;

    public PostgreSqlInstanceData PostgreSqlInstance { get; set; }
    public PostgreSqlStatementData PostgreSqlStatement { get; set; }
}
