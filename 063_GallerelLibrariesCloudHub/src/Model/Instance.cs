/*
 * One deployment instance with its id, public address, status string and region.
 */
using System;

namespace Gallerel.Libraries.CloudHub.Model
{
    [Serializable]
    public class Instance
    {
        public string? instanceId { get; set; }
        public string? publicIPAddress { get; set; }
        public string? status { get; set; }
        public string? region { get; set; }
    }
}
