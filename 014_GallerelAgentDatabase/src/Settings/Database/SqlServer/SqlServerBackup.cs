/*
 * Backup-age settings for a SQL Server connection, with optional per-database overrides. IsValid
 * returns true at once when the check is disabled. Otherwise it validates the shared time spans
 * and then each non-null specific backup, collecting errors into the caller's list.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.Database.Settings.Database.SqlServer;

public class SqlServerBackup : SqlServerBackupBase
{
    public bool Enabled { get; set; }
    public string Description { get; set; } = string.Empty;

    public List<SqlServerSpecificBackup> SpecificBackups { get; set; } = [];

    internal static SqlServerBackup DefaultSettings()
    {
        return new SqlServerBackup()
        {
            Enabled = true,

            Description = string.Empty,

            WarningTimeSpan = "1.00:10:00",
            ErrorTimeSpan = "2.00:10:00",

            SpecificBackups = [],
        };
    }

    public override bool IsValid(List<Error> errors)
    {
        if (!Enabled)
        {
            return true;
        }

        // The returned bool is ignored here, because any errors it adds stay in the list and the
        // final count check catches them.
        base.IsValid(errors);

        if (SpecificBackups != null)
        {
            foreach (var specificBackup in SpecificBackups)
            {
                if (specificBackup != null)
                {
                    // This resolves to the inherited one-argument check. Because the list is
                    // shared, it returns false if any earlier error exists, including ones from
                    // the outer check, and the loop stops at that item.
                    var valid = specificBackup.IsValid(errors);
                    if (!valid)
                    {
                        return valid;
                    }
                }
            }
        }

        return errors.Count == 0;
    }
}
