namespace Gallerel.MonitoringAgent.Database.Models.AzureSQL
{
    /// <summary>
    /// Size of an Azure SQL Database in MB, as the size query returns it.
    /// </summary>
    public class AzureDatabaseSize
    {
        public string Name { get; set; }

        public long UsedSpace { get; set; }

        public long AllocatedSpace { get; set; }

        public long MaximumStorageSize { get; set; }

        /// <summary>
        /// Used space as a fraction of the maximum size (0.25 for a quarter); NaN without a maximum.
        /// </summary>
        public double GetPercent()
        {
            return MaximumStorageSize > 0 ? (double)UsedSpace / MaximumStorageSize : double.NaN;
        }
    }
}
