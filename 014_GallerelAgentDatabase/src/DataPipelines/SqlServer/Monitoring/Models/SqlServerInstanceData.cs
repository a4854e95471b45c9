/*
 * Records whether a SQL Server connection is available, with its log text and error; availability
 * defaults to false.
 */
namespace Gallerel.Agent.Database.DataPipelines.SqlServer.Monitoring.Models;

public class SqlServerInstanceData
{
    public string IsConnectionAvailableLogText { get; set; } = string.Empty;
    public bool IsConnectionAvailable { get; set; } = default;
    public string Error { get; set; }
}
