/*
 * Operating system settings for a VM: computer name, admin user name and a nested Windows
 * configuration that is null when absent.
 */
namespace Gallerel.Libraries.Azure.Models.VirtualMachines
{
    using Newtonsoft.Json;

    public class OSProfile
    {
        [JsonProperty("computerName")]
        public string ComputerName { get; set; }

        [JsonProperty("adminUsername")]
        public string AdminUsername { get; set; }

        [JsonProperty("windowsConfiguration")]
        public WindowsConfiguration WindowsConfiguration { get; set; }
    }
}
