/*
 * SQL Server job check settings, with duration and time-span thresholds taken from
 * Base.TimeDuration, and a factory for its defaults.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Gallerel.Agent.Database.Models;
using Gallerel.Agent.Utilities;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.SettingsProtection;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database.Settings.Database.SqlServer;

/// <summary>
/// "Json Schema for SqlServerJob
/// </summary>
public class SqlServerJob : Base.TimeDuration
{
    /// <summary>
    /// Enabled
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Description
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Set to true to use the provided SQL Statement to get data for this connection.
    /// </summary>
    public bool UseCustomSqlStatementForConnection { get; set; }

    /// <summary>
    /// List of objects
    /// </summary>
    public List<SqlServerSpecificJob> SpecificJobs { get; set; } = new List<SqlServerSpecificJob>();

    /// <summary>
    /// The defaults enable the check with both duration thresholds at 0. A last-run warning comes
    /// after 1 day 10 minutes and an error after 2 days 10 minutes. Custom SQL is off and the list
    /// of specific jobs starts empty.
    /// </summary>
    internal static SqlServerJob DefaultSettings()
    {
        return new SqlServerJob
        {
            Enabled = true,
            DurationWarning = 0,
            DurationError = 0,
            WarningTimeSpan = "1.00:10:00",
            ErrorTimeSpan = "2.00:10:00",
            UseCustomSqlStatementForConnection = false, // default no custom SQL
            SpecificJobs = new List<SqlServerSpecificJob>()
        };
    }
}
