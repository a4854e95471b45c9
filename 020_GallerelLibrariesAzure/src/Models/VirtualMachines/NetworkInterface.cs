/*
 * Holds only a network interface id, named to match JSON directly.
 */
namespace Gallerel.Libraries.Azure.Models.VirtualMachines
{
    public class NetworkInterface
    {
        public string id { get; set; }
    }
}
