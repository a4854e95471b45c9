/*
 * SQL Server Agent and backup check settings, each with a DefaultSettings factory, plus backup
 * validation. Validation writes into a list of errors supplied by the caller. SqlServerBackupBase
 * checks that both time spans parse as TimeSpan, and SqlServerBackup runs that check for itself
 * and then for each specific backup. Every method reports success as the list being empty
 * afterwards, so errors already in the list before the call make the result false.
 */
using System.Text.Json.Serialization;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database.Settings.Database.SqlServer;

#region Health Checks

public class SqlServerAgent
{
    /// <summary>
    /// Enable or disable Agent monitoring.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Agent monitoring starts enabled.
    /// </summary>
    internal static SqlServerAgent DefaultSettings()
    {
        return new SqlServerAgent
        {
            Enabled = true,
        };
    }
}
/// <summary>
/// Json Schema for SqlServerBackup
/// </summary>
public class SqlServerBackup : SqlServerBackupBase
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
    /// List of objects
    /// </summary>
    public List<SqlServerSpecificBackup> SpecificBackups { get; set; } = new List<SqlServerSpecificBackup>();

    /// <summary>
    /// "1.00:10:00" parses as 1 day 10 minutes and "2.00:10:00" as 2 days 10 minutes, so these
    /// defaults pass the span check.
    /// </summary>
    internal static SqlServerBackup DefaultSettings()
    {
        return new SqlServerBackup
        {
            Enabled = true,
            Description = string.Empty,
            WarningTimeSpan = "1.00:10:00",
            ErrorTimeSpan = "2.00:10:00",
            SpecificBackups = new List<SqlServerSpecificBackup>()
        };
    }

    public override bool IsValid(List<Error> errors)
    {
        // A disabled backup check counts as valid whatever its spans hold, and it adds nothing to
        // errors.
        if (!Enabled)
        {
            return true;
        }

        // Validate settings
        base.IsValid(errors);

        // Null lists and null entries are skipped. The loop returns at the first entry after which
        // errors is non-empty, so later entries go unchecked in that call. Because each result is
        // the list count, a bad top-level span already stops the loop at the first entry.
        if (SpecificBackups != null)
        {
            foreach (var specificBackup in SpecificBackups)
            {
                if (specificBackup != null)
                {
                    var isValid = specificBackup.IsValid(errors);

                    if (!isValid)
                    {
                        return isValid;
                    }
                }
            }
        }

        return errors.Count == 0;
    }
}

/// <summary>
/// Json Schema for SqlServerSpecificBackup
/// </summary>
public class SqlServerSpecificBackup : SqlServerBackupBase
{
    /// <summary>
    /// Database name 
    /// </summary>
    public string DatabaseName { get; set; } = string.Empty;
    /// <summary>
    /// Description
    /// </summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Runs the inherited span check on this entry and reports whether the whole errors list is
    /// empty afterwards.
    /// </summary>
    public bool IsValid(List<Error> errors, List<Application> applications, SqlServerSettings connection)
    {
        IsValid(errors);

        return errors.Count == 0;
    }

    /// <summary>
    /// Uses the same spans as the top-level backup defaults: 1 day 10 minutes for a warning, 2 days
    /// 10 minutes for an error.
    /// </summary>
    internal static SqlServerSpecificBackup DefaultSettings()
    {
        return new SqlServerSpecificBackup
        {
            DatabaseName = string.Empty,
            Description = string.Empty,
            WarningTimeSpan = "1.00:10:00",
            ErrorTimeSpan = "2.00:10:00",
        };
    }
}

/// <summary>
/// The spans have no initializer and stay null unless set. A null span fails TryParse and is
/// reported.
/// </summary>
public abstract class SqlServerBackupBase
{
    /// <summary>
    /// How long may a backup be overdue until a warning is given, as a TimeSpan string.
    /// </summary>
    public string WarningTimeSpan { get; set; }
    /// <summary>
    /// How long may a backup be overdue until an error is given, as a TimeSpan string.
    /// </summary>
    public string ErrorTimeSpan { get; set; }

    /// <summary>
    /// Both spans are always checked, so one call can add BAKUP-04 and BAKUP-05 together. Example:
    /// "01:30:00" passes as 1.5 hours, while "90 minutes" fails and adds an error. The two spans
    /// are not compared with each other.
    /// </summary>
    public virtual bool IsValid(List<Error> errors)
    {
        // Validate WarningTimeSpan
        var validatedSpan = TimeSpan.TryParse(this.WarningTimeSpan, out var soonExpired);

        if (!validatedSpan)
        {
            errors.Add(new Error
            {
                Code = $"BAKUP-04",
                Title = "Invalid configuration",
                Message = $"Invalid backup Warning Time Span: {this.WarningTimeSpan}",
            });
        }

        // Validate ErrorTimeSpan
        var isValid = TimeSpan.TryParse(this.ErrorTimeSpan, out var expired);

        if (!isValid)
        {
            errors.Add(new Error
            {
                Code = $"BAKUP-05",
                Title = "Invalid configuration",
                Message = $"Invalid backup Error Time Span: {this.ErrorTimeSpan}",
            });
        }

        return errors.Count == 0;
    }
}
#endregion
