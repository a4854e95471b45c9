/*
 * Holds an Azure SQL database's name, max size and evaluation values as strings; only DatabaseName
 * has a public setter.
 */
namespace Gallerel.MonitoringAgent.SQL.Models
{
    public class AzureDatabaseSize
    {
        public string DatabaseName { get; set; }

        public string MaxSize { get; internal set; }

        public string EvaluationText { get; internal set; }

        public string EvaluationSize { get; internal set; }
    }
}
