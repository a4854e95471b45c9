/*
 * Configures SQL Server size limits: global data and transaction log thresholds from the shared
 * size base, plus a list of per-database entries with their own thresholds.
 */
using Gallerel.Agent.Database.Settings.Database.Base;

namespace Gallerel.Agent.Database.Settings.Database.SqlServer;

public class SqlServerSizeCheck : SizeBase
{
    public bool Enabled { get; set; } = false;
    public List<SqlServerSpecificSizeCheck> SpecificSizeChecks { get; set; } = new();

    /// <summary>
    /// Enables the check with the log limits set to half the data limits. A plain new instance
    /// starts disabled with every limit zero.
    /// </summary>
    internal static SqlServerSizeCheck DefaultSettings()
    {
        return new SqlServerSizeCheck
        {
            Enabled = true,
            WarningSizeMB = 2000, // 2GB
            ErrorSizeMB = 4000, // 4GB
            TransactionLogWarningSizeMB = 1000, // 1GB
            TransactionLogErrorSizeMB = 2000, // 2GB
            SpecificSizeChecks = new List<SqlServerSpecificSizeCheck>()
        };
    }
}

public class SqlServerSpecificSizeCheck : SizeBase
{
    public string DatabaseName { get; set; } = String.Empty;
    public string Description { get; set; } = String.Empty;
}
