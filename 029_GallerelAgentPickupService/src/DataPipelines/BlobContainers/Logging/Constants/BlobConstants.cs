/*
 * Holds the name prefix given to temporary blobs written by container access checks.
 */
namespace Gallerel.Agent.PickupService.DataPipelines.BlobContainers.Logging.Constants;

public static class BlobConstants
{
    internal static readonly string ACCESSCHECKGALLERELPICKUPSERVICEPREFIX = "accessCheckGallerelPickupService";
}
