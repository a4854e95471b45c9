/*
 * Describes one lane of a process map: its domain, height and display renaming, and the services
 * and processes drawn in it, which point back through LaneId.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class BPMLane
    {
        public int LaneId { get; set; }

        public int BPMId { get; set; }

        public int DomainId { get; set; }

        public float Height { get; set; }

        public string ArtifactRenaming { get; set; }

        public List<BPMService> Services { get; set; }

        public List<BPMProcess> Processes { get; set; }
    }
}
