/*
 * Placement of a process on a BPM diagram. It holds the diagram, lane and phase ids, an optional
 * size and position, and an ArtifactRenaming string.
 */
namespace Gallerel.Libraries.Model.Config
{
    [System.Serializable()]
    public class BPMProcess
    {
        public int ProcessBPMId { get; set; }

        public int BPMId { get; set; }

        public int LaneId { get; set; }

        public int PhaseId { get; set; }

        public float? Width { get; set; }

        public float? Height { get; set; }

        public float? X { get; set; }

        public float? Y { get; set; }

        public string ArtifactRenaming { get; set; }
    }
}
