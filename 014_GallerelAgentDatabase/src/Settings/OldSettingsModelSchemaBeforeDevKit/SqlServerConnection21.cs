/*
 * Models the older settings schema so that a legacy JSON file can be read with System.Text.Json. A
 * root object holds debug, environment, version and culture fields, plus lists of SQL Server,
 * Azure SQL Database and PostgreSQL connections. Each SQL Server connection nests agent, backup,
 * job, lock, size-check and SSIS sections that initializers create empty. Secrets are typed
 * JsonElement so they can hold either a bare string or an object, which
 * AgentHelper.NormalizeProtectedString turns into a ProtectedString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.Json;

using Gallerel.Agent.Database.Models;

namespace Gallerel.Agent.Database.Settings.OldSettingsModelSchemaBeforeDevKit
{
    /// <summary>
    /// Root of the legacy document. Unlike the newer model, it carries Debug, Environment, Version
    /// and CultureInfo at the top level, and its strings start empty instead of null.
    /// </summary>
    public class SettingsModel21
    {
        public bool Debug { get; set; }

        public string Environment { get; set; } = string.Empty;

        public string Version { get; set; } = string.Empty;

        public string CultureInfo { get; set; } = string.Empty;

        public List<SqlServerConnection21> Connections { get; set; } = [];

        public List<AzureSqlDatabase21> AzureSqlDatabases { get; set; } = [];

        public List<PostgreSqlDatabase21> PostgreSqlDatabases { get; set; } = [];
    }

    public class SqlServerConnection21
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Name of the instance
        /// </summary>
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// JsonElement keeps the raw token. NormalizeProtectedString accepts a plain string or an
        /// object with a string Protected property, and any other shape yields an empty value.
        /// </summary>
        public JsonElement ConnectionString { get; set; }

        /// <summary>
        /// Each section starts as a new instance, so Backup.Enabled, for example, can be read
        /// without a null check when the file omits the section; its flags are then false.
        /// </summary>
        public SqlServerAgent21 Agent { get; set; } = new();

        public SqlServerBackup21 Backup { get; set; } = new();

        public SqlServerJob21 Job { get; set; } = new();

        public SqlServerLock21 Lock { get; set; } = new();

        public SqlServerSizeCheck21 SizeCheck { get; set; } = new();

        public SSIS21 SSIS { get; set; } = new();

        public List<SqlStatement21> SqlStatements { get; set; } = [];
    }

    public class SqlServerAgent21
    {
        public bool Enabled { get; set; }
    }

    public class SqlServerBackup21
    {
        public bool Enabled { get; set; }

        public string Description { get; set; } = string.Empty;

        public List<SqlServerSpecificBackup21> SpecificBackups { get; set; } = [];

        /// <summary>
        /// Kept as text in the same d.hh:mm:ss form that SqlServerBackupBase parses. The default is
        /// empty, which TimeSpan.TryParse rejects.
        /// </summary>
        public string WarningTimeSpan { get; set; } = string.Empty;

        public string ErrorTimeSpan { get; set; } = string.Empty;
    }

    public class SqlServerSpecificBackup21
    {
        public string DatabaseName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string WarningTimeSpan { get; set; } = string.Empty;

        public string ErrorTimeSpan { get; set; } = string.Empty;
    }

    /// <summary>
    /// Legacy job section. It holds directly the duration and time-span fields that the newer
    /// SqlServerJob gets from TimeDuration.
    /// </summary>
    public class SqlServerJob21
    {
        public bool Enabled { get; set; }

        public List<SqlServerSpecificJob21> SpecificJobs { get; set; } = [];

        public bool UseCustomSqlStatementForConnection { get; set; }

        public string Description { get; set; } = string.Empty;

        public int DurationWarning { get; set; }

        public int DurationError { get; set; }

        public string WarningTimeSpan { get; set; } = string.Empty;

        public string ErrorTimeSpan { get; set; } = string.Empty;
    }


    /// <summary>
    /// Per-job override. Its duration fields default to 0 here, whereas the newer
    /// SqlServerSpecificJob.DefaultSettings sets -1.
    /// </summary>
    public class SqlServerSpecificJob21
    {
        public string JobName { get; set; } = string.Empty;

        public int NumberOfAllowedFails { get; set; }

        public bool ExpectedState { get; set; }

        public DateTime? LastClearDateTimeUTC { get; set; }

        public string Description { get; set; } = string.Empty;

        public int DurationWarning { get; set; }

        public int DurationError { get; set; }

        public string WarningTimeSpan { get; set; } = string.Empty;

        public string ErrorTimeSpan { get; set; } = string.Empty;
    }

    /// <summary>
    /// With no initializers, both thresholds are 0, whereas the newer SqlServerLock defaults are 90
    /// and 300.
    /// </summary>
    public class SqlServerLock21
    {
        public bool Enabled { get; set; }

        public int DurationWarning { get; set; }

        public int DurationError { get; set; }
    }

    /// <summary>
    /// Size-check section, with instance-wide megabyte thresholds for data and transaction log,
    /// plus per-database entries in SpecificSizeChecks.
    /// </summary>
    public class SqlServerSizeCheck21
    {
        public bool Enabled { get; set; }

        public List<SqlServerSpecificSizeCheck21> SpecificSizeChecks { get; set; } = [];

        public int WarningSizeMB { get; set; }

        public int ErrorSizeMB { get; set; }

        public int TransactionLogWarningSizeMB { get; set; }

        public int TransactionLogErrorSizeMB { get; set; }
    }

    public class SqlServerSpecificSizeCheck21
    {
        public string DatabaseName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public int WarningSizeMB { get; set; }

        public int ErrorSizeMB { get; set; }

        public int TransactionLogWarningSizeMB { get; set; }

        public int TransactionLogErrorSizeMB { get; set; }
    }

    public class SSIS21
    {
        public bool Enabled { get; set; }

        public List<SSISProject21> SSISProjects { get; set; } = [];
    }

    public class SSISProject21
    {
        public bool Enabled { get; set; }

        public string FolderName { get; set; } = string.Empty;

        public string ProjectName { get; set; } = string.Empty;

        public string? Description { get; set; }

        public string? ClearDateTime { get; set; }

        /// <summary>
        /// This is the only list in these legacy types with no initializer, so it is null when the
        /// file omits Packages.
        /// </summary>
        public List<SSISPackage21> Packages { get; set; }
    }

    public class SSISPackage21
    {
        public bool Enabled { get; set; }

        public string? ClearDateTime { get; set; }

        public string PackageName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Legacy SQL statement. ConnectionString and Password are JsonElement so either legacy form
    /// can be read, while the newer SqlStatement keeps them as strings. It has no
    /// EnableImpersonation flag.
    /// </summary>
    public class SqlStatement21
    {
        public bool Enabled { get; set; }

        public string DisplayName { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public CommandType CommandType { get; set; }

        public string? UserName { get; set; }

        public JsonElement ConnectionString { get; set; }

        public JsonElement Password { get; set; }

        /// <summary>
        /// Skript som vi ska köra på SQL Servern
        /// </summary>
        public string ExecuteCommand { get; set; } = string.Empty;

        public List<SqlActionScript21> SqlScripts { get; set; } = [];
    }

    public class SqlActionScript21
    {
        public string DisplayName { get; set; } = string.Empty;

        public bool Visible { get; set; }

        /// <summary>
        /// This is nullable and has no initializer, so it is null when absent, whereas the newer
        /// SqlActionScript defaults to an empty string.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Skript som vi ska köra på SQL Servern
        /// </summary>
        public string ExecuteCommand { get; set; } = string.Empty;

        public CommandType CommandType { get; set; }
    }

    /// <summary>
    /// Azure SQL connection. It has the same name, description, secret and statement fields as the
    /// SQL Server one, with a size check in place of the agent, backup, job, lock and SSIS
    /// sections.
    /// </summary>
    public class AzureSqlDatabase21
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Name of the instance
        /// </summary>
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public JsonElement ConnectionString { get; set; }

        public List<SqlStatement21> SqlStatements { get; set; } = [];

        public AzureSqlSizeCheck21 SizeCheck { get; set; } = new();
    }

    public class AzureSqlSizeCheck21
    {
        public bool Enabled { get; set; }
        /// <summary>
        /// Unlike the SQL Server size fields, these names carry no MB unit.
        /// </summary>
        public int WarningSize { get; set; }
        public int ErrorSize { get; set; }

        /// <summary>
        /// Evaluate SQL Database Size AGAINST THE DATABASE/THE EDITION/THE POOL LIMITATION?
        /// </summary>
        public SizeEvaluationType SizeEvaluationType { get; set; }
    }

    public class PostgreSqlDatabase21
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// Name of the instance
        /// </summary>
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public JsonElement ConnectionString { get; set; }

        public List<SqlStatement21> SqlStatements { get; set; } = [];
    }

    /// <summary>
    /// The shape NormalizeProtectedString always returns. Protected is empty when the input is
    /// missing or blank, or has any shape other than a string or an object with a string Protected.
    /// </summary>
    public class ProtectedString
    {
        public string Protected { get; set; } = string.Empty;
    }
}
