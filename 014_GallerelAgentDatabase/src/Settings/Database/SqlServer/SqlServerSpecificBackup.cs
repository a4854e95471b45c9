/*
 * A per-database backup override that has its own warning and error time spans and a description.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.Database.Settings.Database.SqlServer;

public class SqlServerSpecificBackup : SqlServerBackupBase
{
    public string DatabaseName { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// This runs only the inherited time-span parsing, and reports success only if the shared error
    /// list is empty, including errors added earlier by other callers.
    /// </summary>
    public bool IsValid(List<Error> errors, List<Application> applications, SqlServerSettings connection)
    {
        base.IsValid(errors);

        return errors.Count == 0;
    }

    internal static SqlServerSpecificBackup DefaultSettings()
    {
        return new SqlServerSpecificBackup()
        {
            DatabaseName = string.Empty,

            Description = string.Empty,

            WarningTimeSpan = "1.00:10:00",
            ErrorTimeSpan = "2.00:10:00"
        };
    }
}
