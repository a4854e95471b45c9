/*
 * Holds one database's size figures as text; all but DatabaseName have internal setters, so only
 * this assembly can set them.
 */
using System.Runtime.CompilerServices;

namespace Gallerel.MonitoringAgent.Database.Models
{
    public class AzureDatabaseSize
    {
        public string DatabaseName { get; set; }

        public string MaxSize { get; internal set; }

        public string EvaluationText { get; internal set; }

        public string EvaluationSize { get; internal set; }
    }
}
