/*
 * Defines a count check whose settings type is StaticCountSettings and whose SQL text has a
 * default.
 */
using Gallerel.MonitoringAgent.Database.Models.Settings.PostgreSql;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using Gallerel.MonitoringAgent.Database.Models.Settings.AzureSqlDatabase;
namespace Gallerel.MonitoringAgent.Database.Models.Executions
{
    public class ReturnCountStatic : ReturnStatus<StaticCountSettings>
    {
        /// <summary>
        /// The default counts enabled PROTOCOL rows in directory_entity; this public Statement is a
        /// separate property from the base class's internal lowercase statement.
        /// </summary>
        public string? Statement { get; set; } = "SELECT COUNT(o.id) FROM public.directory_entity o WHERE o.type = 'PROTOCOL' AND o.enabled = true";
    }
}
