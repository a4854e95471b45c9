/*
 * Models what every monitored connection has: an enabled flag, a name, a description, a connection
 * string marked [Protect], and custom SQL statements. Each SqlStatement groups several
 * SqlMonitoringStatement checks and SqlActionScript entries for the Web Portal action menu. It
 * also carries an optional impersonation user, connection string and password of its own.
 * GetEnabledMonitoringStatements flattens this tree into the pairs that actually run. The Legacy
 * properties let System.Text.Json still read a statement-level ExecuteCommand and CommandType from
 * older files and write them back only when set, while Newtonsoft.Json skips them entirely. The
 * DefaultSettings factories create enabled starting entries with empty lists.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Gallerel.Agent.Database.Models;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database.Settings.Database;

/// <summary>
/// Base class for all Connection types.
/// </summary>
public abstract class ConnectionBase : IPeasantSettings
{
    /// <summary>
    /// Setting Enabled = true or false. Makes it possible to disable a monitoring. Default is true.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Identifies the entry; the configuration save gives every entry without one a new Guid.
    /// </summary>
    public Guid ConfigurationId { get; set; }

    /// <summary>
    /// Display name for the Monitoring.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Description of the monitored Monitoring.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Connection String to the database instance.
    /// </summary>
    [Protect]
    public string ConnectionString { get; set; }

    /// <summary>
    /// List of SQL Statements to monitor.
    /// </summary>
    public List<SqlStatement> SqlStatements { get; set; } = new List<SqlStatement>();

    /// <summary>
    /// Gets all combinations of enabled SQL statements and their enabled monitoring statements.
    /// Filters by statement-level and monitoring-statement-level Enabled flags.
    /// </summary>
    /// <returns>Enumerable of tuples containing the SQL statement and its enabled monitoring statement.</returns>
    public IEnumerable<(SqlStatement sqlStatement, SqlMonitoringStatement monitoringStatement)> GetEnabledMonitoringStatements()
    {
        // A statement is kept only when it is enabled, and then only its enabled checks are kept.
        // A null list counts as empty instead of throwing. Example: S1 enabled with checks A
        // enabled and B disabled, plus S2 disabled with C enabled, yields only (S1, A). An enabled
        // statement without enabled checks adds nothing. The connection's own Enabled flag is not
        // consulted here. The sequence is lazy, so it reflects the lists at the moment it is
        // enumerated.
        return (SqlStatements ?? new List<SqlStatement>())
            .Where(sqlStatement => sqlStatement.Enabled)
            .SelectMany(sqlStatement =>
                (sqlStatement.MonitoringStatements ?? new List<SqlMonitoringStatement>())
                    .Where(monitoringStatement => monitoringStatement.Enabled)
                    .Select(monitoringStatement => (sqlStatement, monitoringStatement)));
    }
}

/// <summary>
/// Json Schema for SqlStatement
/// </summary>
public class SqlStatement
{
    /// <summary>
    /// Defines if monitoring should be done with this SqlStatement
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Obsolete. Use MonitoringStatements instead. Retained for backward compatibility during deserialization.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("ExecuteCommand")]
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    [Newtonsoft.Json.JsonIgnore]
    public string? LegacyExecuteCommand { get; set; }

    /// <summary>
    /// Obsolete. Use MonitoringStatements instead. Retained for backward compatibility during deserialization.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("CommandType")]
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    [Newtonsoft.Json.JsonIgnore]
    public System.Data.CommandType? LegacyCommandType { get; set; }

    /// <summary>
    /// Defines if impersonation should be done with this SqlStatement
    /// </summary>
    public bool EnableImpersonation { get; set; }

    /// <summary>
    /// Defines the display name of this SQL Statement. Mandatory
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Description of this SQL Statement. Optional
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// All monitoring statements for this SQL statement.
    /// Supports multiple monitoring checks per SQL statement.
    /// </summary>
    public List<SqlMonitoringStatement> MonitoringStatements { get; set; } = new List<SqlMonitoringStatement>();

    /// <summary>
    /// Defines the user name to be used when impersonating this SqlStatement Windows.
    /// </summary>
    public string? UserName { get; set; }

    /// <summary>
    /// Defines the connectionString to use as impersonation to this SqlStatement Windows.
    /// </summary>
    [Protect]
    public string? ConnectionString { get; set; }

    /// <summary>
    /// Defines the password to use as impersonation to this SqlStatement Windows.
    /// </summary>
    [Protect]
    public string? Password { get; set; }

    /// <summary>
    /// Defines one or more SQL Scripts to be displayed as Action Menu items in Web Portal, available when user has selected a Monitoring connection.
    /// </summary>
    public List<SqlActionScript> SqlScripts { get; set; } = new List<SqlActionScript>();

    /// <summary>
    /// A new statement starts enabled but has no checks, so it yields no pairs until a monitoring
    /// statement is added to it.
    /// </summary>
    internal static SqlStatement DefaultSettings()
    {
        return new SqlStatement
        {
            Enabled = true,
            DisplayName = string.Empty,
            Description = string.Empty,
            MonitoringStatements = new List<SqlMonitoringStatement>(),
            SqlScripts = new List<SqlActionScript>()
        };
    }
}

/// <summary>
/// Json Schema for SqlMonitoringStatement - defines a monitoring check
/// </summary>
public class SqlMonitoringStatement
{
    /// <summary>
    /// Defines if this monitoring check is enabled
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Display name for this monitoring check
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Description of what this monitoring check does
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Type command to run SQL-statement
    /// </summary>
    public System.Data.CommandType CommandType { get; set; }

    /// <summary>
    /// Defines the SQL Statement to execute for monitoring. This statement should return a integer value to determine if the execution is healthy or not.
    /// If the statement returns a value greater than 0, it is considered unhealthy.
    /// </summary>
    public string ExecuteCommand { get; set; } = string.Empty;

    /// <summary>
    /// The default check is enabled and of type Text, but its command is only a SQL comment until
    /// someone replaces it.
    /// </summary>
    internal static SqlMonitoringStatement DefaultSettings()
    {
        return new SqlMonitoringStatement
        {
            Enabled = true,
            DisplayName = string.Empty,
            Description = string.Empty,
            CommandType = System.Data.CommandType.Text,
            ExecuteCommand = "-- Add your logic here, review the documentation for examples"
        };
    }
}

/// <summary>
/// Visible defaults to false, so a script shows as an action menu item only when set to true.
/// Description starts as string.Empty but is nullable, so a JSON null can still set it to null.
/// </summary>
public class SqlActionScript
{
    /// <summary>
    /// If true, the script will show in WEB Portal as an Action Menu Item, for the user.
    /// </summary>
    public bool Visible { get; set; }

    /// <summary>
    /// Match this with the tile in the DashBoard where it will be shown.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Optional description of this Action that explains what the action will do.
    /// It will translate this into a UserConfirmationRequired in Web Portal.
    /// </summary>
    public string? Description { get; set; } = string.Empty;

    /// <summary>
    /// SQL Script to execute
    /// </summary>
    public string ExecuteCommand { get; set; } = string.Empty;

    /// <summary>
    /// Type command to run SQL-statement
    /// </summary>
    public System.Data.CommandType CommandType { get; set; }
}
