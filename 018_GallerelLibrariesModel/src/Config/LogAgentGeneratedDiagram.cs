/*
 * One generated C4 diagram, identified by its id and generation key, with a description and a
 * provenance payload held as text.
 */
using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// One generated C4 diagram that would block a hard-delete of a log agent.
    /// </summary>
    [Serializable]
    public class LogAgentGeneratedDiagram
    {
        public int C4DiagramId { get; set; }
        public string GenerationKey { get; set; }
        public string Description { get; set; }
        public string ProvenancePayload { get; set; }
    }
}
