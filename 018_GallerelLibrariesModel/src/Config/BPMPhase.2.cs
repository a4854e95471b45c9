/*
 * A phase of a BPM diagram, linked by BPMId and placed by a float Offset.
 */
namespace Gallerel.Libraries.Model.Config
{
    [System.Serializable()]
    public class BPMPhase
    {
        public int PhaseId { get; set; }

        public int BPMId { get; set; }

        public float Offset { get; set; }
    }
}
