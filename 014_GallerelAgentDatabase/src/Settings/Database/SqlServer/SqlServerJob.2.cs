using System;
using System.Collections.Generic;

using Gallerel.Agent.Database.Settings.Database.Base;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.Database.Settings.Database.SqlServer;

public class SqlServerJob : TimeDuration
{
    public bool Enabled { get; set; }

    public List<SqlServerSpecificJob> SpecificJobs { get; set; } = [];

    public bool UseCustomSqlStatementForConnection { get; set; }

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Duration limits of 0 with span defaults of 1 day 10 minutes and 2 days 10 minutes.
    /// </summary>
    internal static SqlServerJob DefaultSettings()
    {
        return new SqlServerJob()
        {
            Enabled = true,

            DurationWarning = 0,
            DurationError = 0,

            WarningTimeSpan = "1.00:10:00",
            ErrorTimeSpan = "2.00:10:00",

            UseCustomSqlStatementForConnection = false,
            SpecificJobs = [],
        };
    }
}

public class SqlServerSpecificJob : TimeDuration
{
    /// <summary>
    /// The job name that matches a SQL job
    /// </summary>
    public string JobName { get; set; } = string.Empty;

    public int NumberOfAllowedFails { get; set; }

    /// <summary>
    /// Should the job be enabled? True or false for expected job state
    /// </summary>
    public bool ExpectedState { get; set; }

    /// <summary>
    /// At what time the job was Cleared - must be UTC Time
    /// </summary>
    public DateTime? LastClearDateTimeUTC { get; set; }

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Default values for SqlServerSpecificJob
    /// </summary>
    internal static SqlServerSpecificJob DefaultSettings()
    {
        return new SqlServerSpecificJob()
        {
            Description = string.Empty,
            ErrorTimeSpan = TimeSpan.FromMinutes(1).ToString(),
            WarningTimeSpan = TimeSpan.FromSeconds(30).ToString(),
            DurationError = -1,
            DurationWarning = -1,
            ExpectedState = true,
            JobName = string.Empty,
            NumberOfAllowedFails = 0,
        };
    }
}
