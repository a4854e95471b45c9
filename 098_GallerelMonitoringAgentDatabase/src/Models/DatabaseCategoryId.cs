namespace Gallerel.MonitoringAgent.Database.Models
{
  /// <summary>
  /// Category IDs
  /// </summary>
  public enum DatabaseCategoryId
  {
    /// <summary>
    /// SQL Server Instance
    /// </summary>
    SQLSERVER_INSTANCE = 1,
    /// <summary>
    /// SQL Server Agent
    /// </summary>
    SQLSERVER_AGENT = 2,
    /// <summary>
    /// SQL Server Blocking
    /// </summary>
    SQLSERVER_BLOCKING = 3,
    /// <summary>
    /// SQL Server Backups
    /// </summary>
    SQLSERVER_BACKUPS = 4,
    /// <summary>
    /// SQL Server Jobs
    /// </summary>
    SQLSERVER_JOBS = 5,
    /// <summary>
    /// SQL Server Size Checks
    /// </summary>
    SQLSERVER_SIZECHECKS = 6,
    /// <summary>
    /// SQL Server Statements
    /// </summary>
    SQLSERVER_STATEMENTS = 7,
    /// <summary>
    /// SSIS Instance
    /// </summary>
    SSIS_INSTANCE = 10,
    /// <summary>
    /// SSIS Project
    /// </summary>
    SSIS_PROJECT = 11,
    /// <summary>
    /// SSIS Entry Level Point
    /// </summary>
    SSIS_ENTRY_POINT_PACKAGE = 12,
    /// <summary>
    /// SSIS Package
    /// </summary>
    SSIS_PACKAGE = 13,
    /// <summary>
    /// Azure SQL Database
    /// </summary>
    AZURESQL_DATABASE = 20,
    /// <summary>
    /// Azure SQL Size Checks
    /// </summary>
    AZURESQL_SIZECHECKS = 21,
    /// <summary>
    /// Azure SQL Statements
    /// </summary>
    AZURESQL_STATEMENTS = 22,
    /// <summary>
    /// PostgreSQL Server Instance
    /// </summary>
    POSTGRESQL_SERVER = 30,
    /// <summary>
    /// PostgreSQL Statements
    /// </summary>
    POSTGRESQL_STATEMENTS = 31
  }
}
