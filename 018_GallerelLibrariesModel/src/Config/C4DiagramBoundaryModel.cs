/*
 * Describes one boundary drawn on a C4 diagram: its type, alias and label, an optional parent
 * boundary for nesting, its order, size and position, and optional links to a domain, a component
 * type and a repository entity. Three properties are renamed for Newtonsoft.Json, so their JSON
 * keys are BoundaryId, ParentBoundaryId and TypeId; System.Text.Json does not read these
 * attributes.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class C4DiagramBoundaryModel
    {
        [JsonProperty("BoundaryId")]
        public int C4DiagramBoundaryId { get; set; }

        public int C4DiagramId { get; set; }

        public int BoundaryType { get; set; }

        [JsonProperty("ParentBoundaryId")]
        public int? ParentC4DiagramBoundaryId { get; set; }

        public string Alias { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public int? DomainId { get; set; }

        public int BoundaryOrder { get; set; }

        public string? Description { get; set; }

        public double? Width { get; set; }
        public double? Height { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }

        public bool IsSubjectBoundary { get; set; }

        /// <summary>
        /// Serialized under the same TypeId key that C4ComponentTypeModel uses for its own id.
        /// </summary>
        [JsonProperty("TypeId")]
        public int? C4ComponentTypeId { get; set; }

        public bool IsComponentTypeOverridden { get; set; }

        public string? GenerationKey { get; set; }

        public string? GenerationSource { get; set; }

        public int? RepositoryEntityType { get; set; }
        public int? RepositoryEntityId { get; set; }

        public int? ComponentTypeIconSource { get; set; }

        public string? ComponentTypeIconReference { get; set; }

        public string? ResolvedComponentTypeName { get; set; }
    }
}
