/*
 * Windows settings for a VM: agent provisioning and automatic update flags, both false when
 * absent, plus a time zone string.
 */
namespace Gallerel.Libraries.Azure.Models.VirtualMachines;

using Newtonsoft.Json;

public class WindowsConfiguration
{
    [JsonProperty("provisionVMAgent")]
    public bool ProvisionVMAgent { get; set; }

    [JsonProperty("enableAutomaticUpdates")]
    public bool EnableAutomaticUpdates { get; set; }

    [JsonProperty("timeZone")]
    public string TimeZone { get; set; }
}
