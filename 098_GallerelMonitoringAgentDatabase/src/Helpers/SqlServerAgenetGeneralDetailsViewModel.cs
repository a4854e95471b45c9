/*
 * Holds general SQL Server Agent details for display: a name, running state, service state,
 * restart options and error log settings.
 */
namespace Gallerel.MonitoringAgent.Database.Helpers
{
    public class SqlServerAgenetGeneralDetailsViewModel
    {
        public SqlServerAgenetGeneralDetailsViewModel()
        {
                
        }

        public string Name { get; set; }

        public bool IsRunning { get; set; }

        public bool AutoRestartSqlServer { get; set; }

        /// <summary>
        /// The internal setters mean only code inside this assembly can fill these values.
        /// </summary>
        public string ServiceState { get; internal set; }

        public bool AutoRestartSqlAgent { get; internal set; }

        public string ErrorLogFileName { get; internal set; }
        public bool ErrorLogIncludeExecutionTraceMessages { get; internal set; }
    }
}
