/*
 * Response shape for one diagram offered for comparison: its id, name, state, and when and by whom
 * it was last changed.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebAPICore.ApiControllers.Dtos
{
    public class C4DiagramCompareCandidateDto
    {
        public int C4DiagramId { get; set; }
        public string Name { get; set; } = string.Empty;
        public C4DiagramState DiagramState { get; set; }
        public DateTime Changed { get; set; }
        public string ChangedBy { get; set; } = string.Empty;
    }
}
