/*
 * A lane in a BPM diagram, linked by BPMId and DomainId. It has a height and lists the services
 * and processes placed in it.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    [System.Serializable()]
    public class BPMLane
    {
        public int LaneId { get; set; }

        public int BPMId { get; set; }

        public int DomainId { get; set; }

        public float Height { get; set; }

        public List<BPMService> Services { get; set; }

        public List<BPMProcess> Processes { get; set; }
    }
}
