/*
 * A process-map phase placed by its offset; shapes refer to it through PhaseId.
 */
namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class BPMPhase
    {
        public int PhaseId { get; set; }

        public int BPMId { get; set; }

        public float Offset { get; set; }
    }
}
