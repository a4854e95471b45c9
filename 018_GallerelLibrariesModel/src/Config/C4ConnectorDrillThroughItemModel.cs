/*
 * Describes one diagram that a connector can drill through to, with its set, link type and an
 * explanation of the match; the properties are init-only, so they are fixed once the object is
 * built.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class C4ConnectorDrillThroughItemModel
    {
        public int TargetDiagramId { get; init; }

        public string TargetDiagramName { get; init; }

        public int TargetDiagramSetId { get; init; }

        public C4DiagramLinkType LinkType { get; init; }

        public string MatchExplanation { get; init; } = string.Empty;
    }
}
