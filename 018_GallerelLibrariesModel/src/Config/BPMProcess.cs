/*
 * Places one process on a process map within a lane and a phase; size and position are nullable,
 * so any of them may be left unset.
 */
namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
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
