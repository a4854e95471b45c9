/*
 * Ties a VM's image reference to one OS disk and a list of data disks, using the same Disk shape
 * for both.
 */
namespace Gallerel.Libraries.Azure.Models.VirtualMachines
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    public class StorageProfile
    {
        [JsonProperty("imageReference")]
        public ImageReference ImageReference { get; set; }

        [JsonProperty("osDisk")]
        public Disk OSDisk { get; set; }

        [JsonProperty("dataDisks")]
        public List<Disk> DataDisks { get; set; }
    }
}
