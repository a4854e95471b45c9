/*
 * Holds a virtual hard disk's address as a plain string.
 */
namespace Gallerel.Libraries.Azure.Models.VirtualMachines
{
    using Newtonsoft.Json;

    public class VHD
    {
        [JsonProperty("uri")]
        public string Uri { get; set; }
    }
}
