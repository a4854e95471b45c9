using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;

namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    /// <summary>
    /// Settings for reading log blobs from one container, with a backout container for blobs that
    /// are not processed.
    /// </summary>
    public class AzureBlobStorageConfiguration : BaseConfiguration
    {
        /// <summary>
        /// Skips verifying that credentials have LIST and READ on blobContainer and WRITE and DELETE on backoutBlobContainer.
        /// </summary>
        public bool DisableCheckAccessRights { get; set; }

        public Gallerel.Libraries.Models.Generic.Base.Data.ProtectedString BlobStorageConnectionString { get; set; }
        public string ContainerName { get; set; }
        public string BackoutContainerName { get; set; }

        /// <summary>
        /// Removes the blob after processing regardless the Log API response.
        /// </summary>
        public bool RemoveEmptyBlobs { get; set; }
    }
}
