using Microsoft.BizTalk.ExplorerOM;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public static class CatalogExtensions
    {
        /// <summary>
        /// Saves the catalog's changes; when the save fails they are discarded and the error is passed on.
        /// </summary>
        public static void SaveChangesOrDiscard(this BtsCatalogExplorer catalog)
        {
            try
            {
                catalog.SaveChanges();
            }
            catch
            {
                catalog.DiscardChanges();
                throw;
            }
        }
    }
}
