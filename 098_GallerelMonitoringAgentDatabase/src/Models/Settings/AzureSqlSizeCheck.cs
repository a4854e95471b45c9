/*
 * Settings of an Azure SQL size check: whether it runs, its warning and error thresholds, a
 * description, and how the thresholds are read.
 */
namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    public class AzureSqlSizeCheck
    {
        public bool Enabled { get; set; }

        public int WarningSize { get; set; }

        public int ErrorSize { get; set; }

        public string Description { get; set; }

        public SizeEvaluationType SizeEvaluationType { get; set; }
    }
}
