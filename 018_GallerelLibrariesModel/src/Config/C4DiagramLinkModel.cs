/*
 * Describes a navigation link from a diagram, or from one of its nodes or boundaries, to another
 * diagram, with link type, pill kind, an auto-created flag and display names for both ends.
 * Newtonsoft.Json writes the ids under shorter names such as LinkId and SourceNodeId.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class C4DiagramLinkModel
    {
        [JsonProperty("LinkId")]
        public int C4DiagramLinkId { get; set; }

        [JsonProperty("SourceDiagramId")]
        public int SourceC4DiagramId { get; set; }

        /// <summary>
        /// The source node and source boundary ids are both nullable, while the source and target
        /// diagram ids are not.
        /// </summary>
        [JsonProperty("SourceNodeId")]
        public int? SourceC4DiagramNodeId { get; set; }

        [JsonProperty("SourceBoundaryId")]
        public int? SourceC4DiagramBoundaryId { get; set; }

        [JsonProperty("TargetDiagramId")]
        public int TargetC4DiagramId { get; set; }

        public C4DiagramLinkType LinkType { get; set; }

        public bool IsAutoCreated { get; set; }

        public string? GenerationKey { get; set; }

        public string? SourceNodeName { get; set; }

        public string? SourceBoundaryName { get; set; }

        public string? TargetDiagramName { get; set; }
        public int? TargetDiagramSetId { get; set; }

        public C4NavigationPillKind PillKind { get; set; }

        /// <summary>
        /// Defaults to repository-bound, matching the default of LinkSourceLabel below.
        /// </summary>
        public C4LinkSourceType LinkSourceType { get; set; } = C4LinkSourceType.RepositoryBound;

        public string LinkSourceLabel { get; set; } = "repository-bound";
    }
}
