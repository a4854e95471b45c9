/*
 * Holds a connection-availability flag and its log text, which default to false and empty.
 */
namespace Gallerel.Agent.Database.DataPipelines.AzureSql.Monitoring.Models;

public class AzureSqlInstanceData
{
    public bool IsConnectionAvailable { get; set; }
    public string IsConnectionAvailableLogText { get; set; } = string.Empty;
}
