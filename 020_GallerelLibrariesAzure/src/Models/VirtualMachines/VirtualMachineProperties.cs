/*
 * The nested properties of a VM: its id, hardware settings as free-form string pairs, its storage,
 * OS and network profiles, and its provisioning state.
 */
namespace Gallerel.Libraries.Azure.Models.VirtualMachines
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    public class VirtualMachineProperties
    {
        public string vmId { get; set; }

        public Dictionary<string, string> hardwareProfile { get; set; }

        public StorageProfile storageProfile { get; set; }

        public OSProfile osProfile { get; set; }

        public NetworkProfile networkProfile { get; set; }

        public string provisioningState { get; set; }
    }
}
