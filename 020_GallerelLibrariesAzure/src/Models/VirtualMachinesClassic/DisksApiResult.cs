/*
 * Wraps a list of classic disks under the Disks key.
 */
namespace Gallerel.Libraries.Azure.Models.VirtualMachinesClassic
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    public class DisksApiResult
    {
        public List<Disk> Disks { get; set; }
    }
}
