/*
 * Holds a deserialized list of VirtaulMachine items under a property named value.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.VirtualMachines
{
    [System.Serializable]
    public class VirtaulMachinesApiResult
    {
        public List<VirtaulMachine> value { get; set; }
    }
}
