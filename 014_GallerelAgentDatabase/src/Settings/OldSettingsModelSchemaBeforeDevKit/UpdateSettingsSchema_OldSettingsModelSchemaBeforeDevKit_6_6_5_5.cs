using System.Data;
using System.Text.Json;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database.Settings.OldSettingsModelSchemaBeforeDevKit;

/// <summary>
/// Temporary settings model matching the legacy configuration schema (prior to Dev Kit references).
/// Used during migration to read the legacy settings file from version 21.x.
/// </summary>
public class SettingsModel21
{
    /// <summary>
    /// Setting Debug = false or true. Just a setting we use, where nothing is implemented yet.
    /// </summary>
    public bool Debug { get; set; }

    /// <summary>
    /// Environment belonging to this Agent. Is should match an environment in Gallerel Web.
    /// If it does not, a new Environment will be created in the Web.
    /// </summary>
    public String Environment { get; set; } = string.Empty;

    /// <summary>
    /// Version of the Agent. Is controlled by the Agent code automatically.
    /// </summary>
    public String Version { get; set; } = string.Empty;

    /// <summary>
    /// Sets the culture for Gallerel and the error messages.
    /// </summary>
    public String CultureInfo { get; set; } = string.Empty;

    /// <summary>
    /// Configuration for monitoring different connections.
    /// </summary>
    public List<SqlServerConnection21> Connections { get; set; } = new List<SqlServerConnection21>();

    /// <summary>
    /// Configuration for monitoring Azure SQL Databases.
    /// </summary>
    public List<AzureSqlDatabase21> AzureSqlDatabases { get; set; } = new List<AzureSqlDatabase21>();

    /// <summary>
    /// Configuration for monitoring PostgreSQL Databases.
    /// </summary>
    public List<PostgreSqlDatabase21> PostgreSqlDatabases { get; set; } = new List<PostgreSqlDatabase21>();
}

/// <summary>
/// Configuration for monitoring a specific SQL Server connection.
/// </summary>
public class SqlServerConnection21
{
    /// <summary>
    /// If enabled, monitoring is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Name of the connection. Will show up in Gallerel Web and in notifications.
    /// </summary>
    public String Name { get; set; } = string.Empty;

    /// <summary>
    /// Description of what this connection is and/or what system it connects to, will show in Gallerel Web and in some notifications.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Connection String to the database instance.
    /// </summary>
    public JsonElement ConnectionString { get; set; }

    /// <summary>
    /// SQL Agent monitoring configuration.
    /// </summary>
    public SqlServerAgent21 Agent { get; set; } = new SqlServerAgent21();

    /// <summary>
    /// SQL-database backup monitoring configuration.
    /// </summary>
    public SqlServerBackup21 Backup { get; set; } = new SqlServerBackup21();

    /// <summary>
    /// SQL Job monitoring configuration.
    /// </summary>
    public SqlServerJob21 Job { get; set; } = new SqlServerJob21();

    /// <summary>
    /// SQL Blocking Lock monitoring configuration.
    /// </summary>
    public SqlServerLock21 Lock { get; set; } = new SqlServerLock21();

    /// <summary>
    /// SQL Data file size monitoring configuration.
    /// </summary>
    public SqlServerSizeCheck21 SizeCheck { get; set; } = new SqlServerSizeCheck21();

    /// <summary>
    /// SSIS Catalog monitoring configuration.
    /// </summary>
    public SSIS21 SSIS { get; set; } = new SSIS21();

    /// <summary>
    /// List of SQL Statements to monitor on the connection level.
    /// </summary>
    public List<SqlStatement21> SqlStatements { get; set; } = new List<SqlStatement21>();
}

/// <summary>
/// SQL Agent monitoring configuration.
/// </summary>
public class SqlServerAgent21
{
    /// <summary>
    /// If enabled, monitoring is enabled.
    /// </summary>
    public bool Enabled { get; set; }
}

/// <summary>
/// SQL-database backup monitoring configuration.
/// </summary>
public class SqlServerBackup21
{
    /// <summary>
    /// If enabled, monitoring is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Description text.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// List of specific backup monitoring configurations.
    /// </summary>
    public List<SqlServerSpecificBackup21> SpecificBackups { get; set; } = new List<SqlServerSpecificBackup21>();

    /// <summary>
    /// How long time since a specific backup should cause a warning message.
    /// For example you can type "01:30:00" => Warnings will trigger after 1.5 hours.
    /// </summary>
    public string WarningTimeSpan { get; set; } = string.Empty;

    /// <summary>
    /// How long time since a specific backup should cause a error message.
    /// For example you can type "01:30:00" => Warnings will trigger after 1.5 hours.
    /// </summary>
    public string ErrorTimeSpan { get; set; } = string.Empty;
}

/// <summary>
/// Specific database backup configuration.
/// </summary>
public class SqlServerSpecificBackup21
{
    /// <summary>
    /// The name of the specific database. For example "BizTalkMgmtDb".
    /// </summary>
    public string DatabaseName { get; set; } = string.Empty;

    /// <summary>
    /// Description of what this database is and/or what system it connects to, will show in Gallerel Web and in some notifications.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// How long time since a specific backup should cause a warning message.
    /// For example you can type "01:30:00" => Warnings will trigger after 1.5 hours.
    /// </summary>
    public string WarningTimeSpan { get; set; } = string.Empty;

    /// <summary>
    /// How long time since a specific backup should cause a error message.
    /// For example you can type "01:30:00" => Warnings will trigger after 1.5 hours.
    /// </summary>
    public string ErrorTimeSpan { get; set; } = string.Empty;
}

/// <summary>
/// SQL Job monitoring configuration.
/// </summary>
public class SqlServerJob21
{
    /// <summary>
    /// If enabled, monitoring is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Description text.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// List of specific SQL Job monitoring configurations.
    /// </summary>
    public List<SqlServerSpecificJob21> SpecificJobs { get; set; } = new List<SqlServerSpecificJob21>();

    /// <summary>
    /// How long time a execution time a job should take before it should cause a warning message. In seconds.
    /// If set to 3600 a warning message will be triggered after 3600 seconds or one hour.
    /// Set to 0 to disable.
    /// </summary>
    public int DurationWarning { get; set; }

    /// <summary>
    /// How long time a execution time a job should take before it should cause a error message. In seconds.
    /// If set to 3600 a error message will be triggered after 3600 seconds or one hour.
    /// Set to 0 to disable.
    /// </summary>
    public int DurationError { get; set; }

    /// <summary>
    /// How long time since a job was las run should cause a warning message.
    /// Example: "01:30:00" => Warnings will trigger after 1.5 hours.
    /// </summary>
    public string WarningTimeSpan { get; set; } = string.Empty;

    /// <summary>
    /// How long time since a job was las run should cause a error message.
    /// Example: "01:30:00" => Warnings will trigger after 1.5 hours.
    /// </summary>
    public string ErrorTimeSpan { get; set; } = string.Empty;

    /// <summary>
    /// Set to true to use the SQL Statements specified for the connection to get the Last Run and Duration.
    /// </summary>
    public bool UseCustomSqlStatementForConnection { get; set; }
}

/// <summary>
/// Specific SQL Job monitoring configuration.
/// </summary>
public class SqlServerSpecificJob21
{
    /// <summary>
    /// Number of times the job is allowed to fail before causing a warning message at monitoring.
    /// Use this for jobs that can sometimes just fails but do not require intervention from operations team.
    /// </summary>
    public int NumberOfAllowedFails { get; set; }

    /// <summary>
    /// The name of the specific SQL job. For example "CollectAndUploadCounters".
    /// </summary>
    public string JobName { get; set; } = string.Empty;

    /// <summary>
    /// Description of what this SQL job is doing and/or what system it is used for, will show in Gallerel Web and in some notifications.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Expected state, Enabled or Disabled.
    /// This setting allows for alerts if a job is unexpectedly disabled or being enabled.
    /// </summary>
    public bool ExpectedState { get; set; }

    /// <summary>
    /// Not used in Agent version 21.x and onwards. Replaced by ClearedSettingsForSpecificJob_{jobname}
    /// "2024-03-18" if set, will ignors the information/warnings/errors on or before this datetime if success.
    /// </summary>
    public DateTime? LastClearDateTimeUTC { get; set; }

    /// <summary>
    /// How long time a execution time a job should take before it should cause a warning message. In seconds.
    /// If set to 3600 a warning message will be triggered after 3600 seconds or one hour.
    /// Set to 0 to disable. Overrides the global SqlServerJob setting.
    /// </summary>
    public int DurationWarning { get; set; }

    /// <summary>
    /// How long time a execution time a job should take before it should cause a error message. In seconds.
    /// If set to 3600 a error message will be triggered after 3600 seconds or one hour.
    /// Set to 0 to disable. Overrides the global SqlServerJob setting.
    /// </summary>
    public int DurationError { get; set; }

    /// <summary>
    /// How long time since a specific backup should cause a warning message.
    /// For example you can type "01:30:00" => Warnings will trigger after 1.5 hours.
    /// </summary>
    public string WarningTimeSpan { get; set; } = string.Empty;

    /// <summary>
    /// How long time since a specific backup should cause a error message.
    /// For example you can type "01:30:00" => Warnings will trigger after 1.5 hours.
    /// </summary>
    public string ErrorTimeSpan { get; set; } = string.Empty;
}

/// <summary>
/// SQL Blocking Lock monitoring configuration.
/// </summary>
public class SqlServerLock21
{
    /// <summary>
    /// If enabled, monitoring is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Maximum Duration of lock in seconds that should cause a Warning message
    /// Example "10" will result in a warning message if a spid is blocked for more than 10 seconds.
    /// </summary>
    public int DurationWarning { get; set; }

    /// <summary>
    /// Maximum Duration of lock in seconds that should cause a Error message
    /// Example "10" will result in a warning message if a spid is blocked for more than 10 seconds.
    /// </summary>
    public int DurationError { get; set; }
}

/// <summary>
/// SQL Data file size monitoring configuration.
/// </summary>
public class SqlServerSizeCheck21
{
    /// <summary>
    /// If enabled, monitoring is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Maximum size in MB. If a SQL Database get bigger, set status to Warning.
    /// </summary>
    public int WarningSizeMB { get; set; }

    /// <summary>
    /// Maximum size in MB. If a SQL Database get bigger, set status to Error.
    /// </summary>
    public int ErrorSizeMB { get; set; }

    /// <summary>
    /// Maximum size in MB. If a Log file get bigger, set status to Warning.
    /// </summary>
    public int TransactionLogWarningSizeMB { get; set; }

    /// <summary>
    /// Maximum size in MB. If a Log file get bigger, set status to Error.
    /// </summary>
    public int TransactionLogErrorSizeMB { get; set; }

    /// <summary>
    /// List of specific size checks for individual databases.
    /// </summary>
    public List<SqlServerSpecificSizeCheck21> SpecificSizeChecks { get; set; } = new List<SqlServerSpecificSizeCheck21>();
}

/// <summary>
/// Specific database size check configuration.
/// </summary>
public class SqlServerSpecificSizeCheck21
{
    /// <summary>
    /// Maximum size in MB. If a SQL Database get bigger, set status to Warning.
    /// </summary>
    public int WarningSizeMB { get; set; }

    /// <summary>
    /// Maximum size in MB. If a SQL Database get bigger, set status to Error.
    /// </summary>
    public int ErrorSizeMB { get; set; }

    /// <summary>
    /// Maximum size in MB. If a Log file get bigger, set status to Warning.
    /// </summary>
    public int TransactionLogWarningSizeMB { get; set; }

    /// <summary>
    /// Maximum size in MB. If a Log file get bigger, set status to Error.
    /// </summary>
    public int TransactionLogErrorSizeMB { get; set; }

    /// <summary>
    /// The name of the specific database. For example "BizTalkMgmtDb".
    /// </summary>
    public string DatabaseName { get; set; } = string.Empty;

    /// <summary>
    /// Description of what this database is and/or what system it connects to, will show in Gallerel Web and in some notifications.
    /// </summary>
    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// SSIS Catalog monitoring configuration.
/// </summary>
public class SSIS21
{
    /// <summary>
    /// If enabled, monitoring is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// List of SSIS projects to monitor.
    /// </summary>
    public List<SSISProject21> SSISProjects { get; set; } = new List<SSISProject21>();
}

/// <summary>
/// SSIS project monitoring configuration.
/// </summary>
public class SSISProject21
{
    /// <summary>
    /// If enabled, monitoring is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Name of the SSIS project folder, as displayed in SSMS.
    /// </summary>
    public string FolderName { get; set; } = string.Empty;

    /// <summary>
    /// Name of the SSIS project, as displayed in SSMS.
    /// </summary>
    public string ProjectName { get; set; } = string.Empty;

    /// <summary>
    /// Set Description (Display name) of the SSIS project as displayed in Gallerel Web.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// (OPTIONAL) Restart purge count time for ALL SSIS-packages I this project. Use when package name is added or removed from this list.
    /// Example: Get new information on all packages in the project => Set the value to a new DateTime.
    /// </summary>
    public String? ClearDateTime { get; set; }

    /// <summary>
    /// (OPTIONAL) List of SSIS packages to specifically monitor. Most Alert Information settings can be individually set. If Enabled is false, the whole project will not be monitored.
    /// </summary>
    public List<SSISPackage21>? Packages { get; set; }
}

/// <summary>
/// SSIS package monitoring configuration.
/// </summary>
public class SSISPackage21
{
    /// <summary>
    /// If enabled, monitoring is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Name of the SSIS package, as displayed in SSMS.
    /// </summary>
    public string PackageName { get; set; } = string.Empty;

    /// <summary>
    /// (OPTIONAL) Restart purge count time for this SSIS-Package. Make use when a new date is required to purge all alerts before this time. For example just fixed the SSIS Job.
    /// Example: Get new information on this specific package => Set the value to a new DateTime.
    /// </summary>
    public String? ClearDateTime { get; set; }
}

/// <summary>
/// SQL Statement monitoring configuration.
/// </summary>
public class SqlStatement21
{
    /// <summary>
    /// Enables or disables this SQL Statement monitoring.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Unique identifier for the monitoring check.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Optional description of this SQL Statement.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// SQL statement expected to return a single integer: 0 = healthy, positive = warning/critical severity.
    /// </summary>
    public string ExecuteCommand { get; set; } = string.Empty;

    /// <summary>
    /// Command type: Text (default), StoredProcedure, or TableDirect.
    /// </summary>
    public CommandType CommandType { get; set; }

    /// <summary>
    /// Defines if Windows impersonation should be used for this SQL Statement.
    /// </summary>
    public bool EnableImpersonation { get; set; }

    /// <summary>
    /// Connection string specific for this SQL Statement - running with impersonation.
    /// </summary>
    public JsonElement ConnectionString { get; set; }

    /// <summary>
    /// Username for impersonation (Windows username format: Domain\Username).
    /// </summary>
    public string? UserName { get; set; }

    /// <summary>
    /// Password for impersonation (stored as protected string).
    /// </summary>
    public JsonElement Password { get; set; }

    /// <summary>
    /// List of SQL Scripts to run. Placed under Action Menu in Gallerel Web.
    /// </summary>
    public List<SqlActionScript21> SqlScripts { get; set; } = new List<SqlActionScript21>();
}

/// <summary>
/// SQL Action Script configuration.
/// </summary>
public class SqlActionScript21
{
    /// <summary>
    /// If true, the script will show in Gallerel Web as an Action Menu item.
    /// </summary>
    public bool Visible { get; set; }

    /// <summary>
    /// Match this with the tile in the DashBoard where it will be shown.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Optional description of what this script will do when executed.
    /// It will translate this into a UserConfirmationRequired in Web Portal.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// SQL Script to execute.
    /// </summary>
    public string ExecuteCommand { get; set; } = string.Empty;

    /// <summary>
    /// Type of SQL command to execute.
    /// </summary>
    public CommandType CommandType { get; set; }
}

/// <summary>
/// Configuration for monitoring a specific Azure SQL Database connection.
/// </summary>
public class AzureSqlDatabase21
{
    /// <summary>
    /// If enabled, monitoring is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Name of the connection. Will show up in Gallerel Web and in notifications.
    /// </summary>
    public String Name { get; set; } = string.Empty;

    /// <summary>
    /// Description of what this connection is and/or what system it connects to, will show in Gallerel Web and in some notifications.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Connection String to the database instance.
    /// </summary>
    public JsonElement ConnectionString { get; set; }

    /// <summary>
    /// SQL Database monitoring configuration.
    /// </summary>
    public AzureSqlSizeCheck21 SizeCheck { get; set; } = new AzureSqlSizeCheck21();

    /// <summary>
    /// List of SQL Statements to monitor on the connection level.
    /// </summary>
    public List<SqlStatement21> SqlStatements { get; set; } = new List<SqlStatement21>();
}

/// <summary>
/// SQL Database monitoring configuration.
/// </summary>
public class AzureSqlSizeCheck21
{
    /// <summary>
    /// If enabled, monitoring is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Maximum size in GB. If a SQL Database get bigger, set status to Warning.
    /// </summary>
    public int WarningSize { get; set; }

    /// <summary>
    /// Maximum size in GB. If a SQL Database get bigger, set status to Error.
    /// </summary>
    public int ErrorSize { get; set; }

    /// <summary>
    /// Defines how the size is evaluated.
    /// </summary>
    public Models.SizeEvaluationType SizeEvaluationType { get; set; }
}

/// <summary>
/// Configuration for monitoring a specific PostgreSQL Database connection.
/// </summary>
public class PostgreSqlDatabase21
{
    /// <summary>
    /// If enabled, monitoring is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Name of the connection. Will show up in Gallerel Web and in notifications.
    /// </summary>
    public String Name { get; set; } = string.Empty;

    /// <summary>
    /// Description of what this connection is and/or what system it connects to, will show in Gallerel Web and in some notifications.
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Connection String to the database instance.
    /// </summary>
    public JsonElement ConnectionString { get; set; }

    /// <summary>
    /// List of SQL Statements to monitor on the connection level.
    /// </summary>
    public List<SqlStatement21> SqlStatements { get; set; } = new List<SqlStatement21>();
}

/// <summary>
/// Represents a protected string as used in Gallerel 6.x configuration files.
/// </summary>
public class ProtectedString
{
    /// <summary>
    /// The encrypted/protected string value.
    /// </summary>
    public string Protected { get; set; } = string.Empty;
}
