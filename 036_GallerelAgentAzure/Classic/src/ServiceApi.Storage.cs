using Gallerel.Agent.Azure.Helpers;
using Gallerel.Agent.Azure.Models.ViewModels;

namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// The storage routes: a queue's details and messages, blob containers' and file shares'
    /// items, their downloads and deletes, and their thresholds.
    /// </summary>
    public partial class ServiceApi
    {
        /// <summary>
        /// One page of a queue's messages with the queue as Azure has it, rated by the queue's thresholds.
        /// </summary>
        private QueueDetailsViewModel GetQueueDetails(string resourceName, string applicationName, int page)
        {
            var storage = AzureStorageHelper.GetStorageFromApplicationName(applicationName, out var settingsModel);
            var manager = AzureStorageHelper.CreateStorageManagerForStorage(applicationName, storage);
            return AzureStorageHelper.GetQueueMessages(resourceName, applicationName, settingsModel, storage, manager, page);
        }
    }
}
