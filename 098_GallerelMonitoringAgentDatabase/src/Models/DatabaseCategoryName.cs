namespace Gallerel.MonitoringAgent.Database.Models
{
  /// <summary>
  /// Category names
  /// </summary>
  public static class DatabaseCategoryName
  {
    /// <summary>
    /// SQL Database Backups
    /// </summary>
    public const string BACKUPS = "SQL Backups";

    /// <summary>
    /// SQL Jobs
    /// </summary>
    public const string JOBS = "SQL Jobs";

    /// <summary>
    /// SQL Database Size Checks
    /// </summary>
    public const string SIZECHECKS = "SQL Size Checks";

    /// <summary>
    /// SQL Statements
    /// </summary>
    public const string STATEMENTS = "SQL Statements";

    /// <summary>
    /// SQL Blocking
    /// </summary>
    public const string BLOCKING = "SQL Blocking";

    /// <summary>
    /// SQL Server Agent
    /// </summary>
    public const string SQLSERVERAGENT = "SQL Server Agent";

    /// <summary>
    /// SQL Server Instance
    /// </summary>
    public const string SQL_INSTANCE = "SQL Instance";

    //SSIS - Prefix
    private const string SSIS = "SSIS";

    /// <summary>
    /// SSIS Project
    /// </summary>
    public const string SSISPROJECT = "SSIS Project";
    
    /// <summary>
    /// SSIS Package
    /// </summary>
    public const string SSISPACKAGE = "SSIS Package";

    /// <summary>
    /// SSIS Entry Package
    /// </summary>
    public const string SSIS_ENTRY_POINT_PACKAGE = "SSIS Entry Package";
    
    /// <summary>
    /// SSIS Instance
    /// </summary>
    public const string SSIS_INSTANCE = "SSIS Instance";

    // Azure - Prefix
    private const string AZURE = "Azure - ";

    /// <summary>
    /// Size Checks
    /// </summary>
    public const string AZURESQL_SIZECHECKS = AZURE + "SQL Size Checks";

    /// <summary>
    /// SQL Statements
    /// </summary>
    public const string AZURESQL_STATEMENTS = AZURE + "SQL Statements";

    /// <summary>
    /// SQL Database
    /// </summary>
    public const string AZURESQL_DATABASE = AZURE + "SQL Database";

    // PostgreSQL
    private const string POSTGRESQL = "PostgreSQL - ";

    /// <summary>
    /// PostgreSQL SQL Statements
    /// </summary>
    public const string POSTGRESQL_STATEMENTS = POSTGRESQL + "SQL Statements";

    /// <summary>
    /// PostgreSQL Server
    /// </summary>
    public const string POSTGRESQL_SERVER = POSTGRESQL + "Server";
  }
}
