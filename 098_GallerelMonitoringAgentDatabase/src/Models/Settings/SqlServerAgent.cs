/*
 * Holds the single agent setting as text; nothing here parses it.
 */
namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    public class SqlServerAgent
    {
        public string AutoRestartSqlServer { get; set; }
    }
}
