/*
 * Holds one index's fragmentation percentage before and after maintenance, together with its
 * table, index name and page count.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.Database
{
    public class DbIndexFragmentation
    {
        public string TableName { get; set; } = string.Empty;
        public string IndexName { get; set; } = string.Empty;
        public double FragmentationBeforePercent { get; set; }
        public double FragmentationAfterPercent { get; set; }
        public long PageCount { get; set; }
    }
}
