namespace Gallerel.MonitoringAgent.Database.Models.AzureSQL
{
    /// <summary>
    /// The size read from an Azure SQL Database, or the text of the error that stopped the read.
    /// </summary>
    public class AzureDatabaseSizeState
    {
        public AzureDatabaseSize AzureDatabaseSize { get; set; }

        public string ErrorText { get; set; }
    }
}
