/*
 * Lists a VM's network interfaces; null if the key is missing.
 */
namespace Gallerel.Libraries.Azure.Models.VirtualMachines
{
    using System.Collections.Generic;

    public class NetworkProfile
    {
        public List<NetworkInterface> networkInterfaces { get; set; }
    }
}
