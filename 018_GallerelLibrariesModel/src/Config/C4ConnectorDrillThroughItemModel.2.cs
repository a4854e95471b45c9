using Gallerel.Libraries.Model.Config.Types;
using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// SDD C4-021: one destination in a connector drill-through menu.
    /// </summary>
    [Serializable()]
    public class C4ConnectorDrillThroughItemModel
    {
        /// <summary>
        /// Init-only, so each menu entry is fixed once built.
        /// </summary>
        public int TargetDiagramId { get; init; }

        public string TargetDiagramName { get; init; }

        /// <summary>
        /// Diagram set of the target, so the client can open it within that set.
        /// </summary>
        public int TargetDiagramSetId { get; init; }

        public C4DiagramLinkType LinkType { get; init; }

        /// <summary>
        /// One-level explanation only: "Directly linked" vs
        /// "Related through connected resources" — never a full impact list.
        /// </summary>
        public string MatchExplanation { get; init; } = string.Empty;
    }
}
