/*
 * Wraps the VM list found under the JSON key "value".
 */
namespace Gallerel.Libraries.Azure.Models.VirtualMachines
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class VirtualMachinesApiResult
    {
        public List<VirtualMachine> value { get; set; }
    }
}
