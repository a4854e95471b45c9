/*
 * Holds warning and error thresholds for an Azure SQL database size check, with a switch and a
 * choice of how the size is evaluated.
 */
using Gallerel.Agent.Database.Models;

namespace Gallerel.Agent.Database.Settings.Database.AzureSqlDatabase;

/// <summary>
/// Size check configuration for an Azure SQL Database.
/// </summary>
public class AzureSqlDatabaseSizeCheck
{
    public bool Enabled { get; set; } = false;
    public int WarningSize { get; set; }
    public int ErrorSize { get; set; }

    public SizeEvaluationType SizeEvaluationType { get; set; }

    /// <summary>
    /// Gives an enabled check that warns at 75 and errors at 90, read as percentages; a plain new
    /// instance starts disabled with both thresholds zero.
    /// </summary>
    internal static AzureSqlDatabaseSizeCheck DefaultSettings()
    {
        return new AzureSqlDatabaseSizeCheck
        {
            Enabled = true,
            WarningSize = 75,
            ErrorSize = 90,
            SizeEvaluationType = SizeEvaluationType.Percent
        };
    }
}
