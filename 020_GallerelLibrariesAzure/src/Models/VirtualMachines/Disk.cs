/*
 * Describes a VM disk and its nested VHD location. Without JsonProperty, its lower-case property
 * names must match the JSON keys directly.
 */
namespace Gallerel.Libraries.Azure.Models.VirtualMachines
{
    public class Disk
    {
        public string osType { get; set; }

        public string name { get; set; }

        public string createOption { get; set; }

        public VHD vhd { get; set; }

        public string caching { get; set; }
    }
}
