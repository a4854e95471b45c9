using Gallerel.MonitoringAgent.SQL.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    /// <summary>
    /// Model for PostgreSql database - settings file 
    /// </summary>
    public class PostgreSqlDatabase : ConnectionBase
    {
    }
}
