/*
 * Lock-check settings built on Duration. The defaults enable the check, with warning and error
 * thresholds of 90 and 300.
 */
using Gallerel.Agent.Database.Settings.Database.Base;

namespace Gallerel.Agent.Database.Settings.Database.SqlServer;

public class SqlServerLock : Duration
{
    public bool Enabled { get; set; }

    internal static SqlServerLock DefaultSettings()
    {
        return new SqlServerLock()
        {
            Enabled = true,

            DurationWarning = 90,
            DurationError = 300,
        };
    }
}
