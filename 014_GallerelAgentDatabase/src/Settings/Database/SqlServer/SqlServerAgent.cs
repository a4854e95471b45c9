/*
 * Settings for the SQL Server Agent check. DefaultSettings returns an instance with the check
 * enabled.
 */
namespace Gallerel.Agent.Database.Settings.Database.SqlServer;

public class SqlServerAgent
{
    public bool Enabled { get; set; }

    internal static SqlServerAgent DefaultSettings()
    {
        return new SqlServerAgent()
        {
            Enabled = true
        };
    }
}
