/*
 * Counts the generated Articles, Building Blocks and C4 Diagrams that one log agent reaches
 * indirectly through its linked items; all counts default to 0.
 */
using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Per-artifact-type counts of Gallerel-generated documents attached indirectly to the log agent (via Service Link / Transport Link / Endpoint / Integration).
    /// </summary>
    [Serializable]
    public class LogAgentGeneratedDocuments
    {
        /// <summary>
        /// LogAgentId is the config id; LogAgentValueId is the long value id of the same name that
        /// LogAgent carries.
        /// </summary>
        public int LogAgentId { get; set; }

        public long LogAgentValueId { get; set; }

        /// <summary>
        /// Generated Articles authored by the integration generator.
        /// </summary>
        public int Articles { get; set; }

        /// <summary>
        /// Generated Building Blocks authored by the integration generator.
        /// </summary>
        public int BuildingBlocks { get; set; }

        /// <summary>
        /// Generated C4 Diagrams authored by the integration generator.
        /// </summary>
        public int C4Diagrams { get; set; }
    }
}
