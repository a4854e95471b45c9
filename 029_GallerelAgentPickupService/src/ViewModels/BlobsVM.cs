/*
 * Settings model that adds a blob storage connection, main and backout container names and two
 * options to the inherited log source configuration.
 */
namespace Gallerel.Agent.PickupService.ViewModels
{
    public class BlobsVm : LogSourceConfigVm
    {
        public bool DisableCheckAccessRights { get; set; }
        public string? BlobStorageConnectionString { get; set; }
        public string? ContainerName { get; set; }
        public string? BackoutContainerName { get; set; }
        /// <summary>
        /// Typed as a nullable string, not a bool like the access-rights setting.
        /// </summary>
        public string? RemoveEmptyBlobs { get; set; }
    }
}
