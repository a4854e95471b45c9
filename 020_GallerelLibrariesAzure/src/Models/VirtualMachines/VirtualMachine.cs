/*
 * One VM with its id, name, type, location, tags and nested properties. The property names are
 * lower-case so they match JSON keys without attributes.
 */
namespace Gallerel.Libraries.Azure.Models.VirtualMachines
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class VirtualMachine
    {
        public string id { get; set; }

        public string name { get; set; }

        public string type { get; set; }

        public string location { get; set; }

        public Dictionary<string, string> tags { get; set; }

        public VirtualMachineProperties properties { get; set; }
    }
}
