/*
 * Defines the catalogue entry for a C4 component type, with its name, category, icon, built-in
 * flag, sort order and audit fields. It also defines a usage row that records which diagram
 * element uses a type and whether that type was resolved or overridden.
 */
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Types;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class C4ComponentTypeModel
    {
        [JsonProperty("TypeId")]
        public int C4ComponentTypeId { get; set; }

        public string Name { get; set; } = string.Empty;

        public string? Description { get; set; }

        public string? Category { get; set; }

        public IconSourceType IconSource { get; set; }

        public string? IconReference { get; set; }

        public bool IsBuiltIn { get; set; }

        /// <summary>
        /// Enforced only where DataAnnotations validation runs: -1 fails with this message, while 0
        /// passes.
        /// </summary>
        [Range(0, int.MaxValue, ErrorMessage = "Sort order must be zero or a positive number.")]
        public int SortOrder { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// CreatedBy and ChangedBy have no default, so they are null until set.
        /// </summary>
        public string CreatedBy { get; set; }

        public DateTime Created { get; set; }

        public string ChangedBy { get; set; }

        public DateTime Changed { get; set; }
    }

    [Serializable]
    public class C4ComponentTypeUsageModel
    {
        public int C4DiagramId { get; set; }

        public string DiagramName { get; set; } = string.Empty;

        public C4DiagramState DiagramState { get; set; }

        public int C4DiagramSetId { get; set; }

        public string DiagramSetName { get; set; } = string.Empty;

        public int ElementId { get; set; }

        public string ElementKind { get; set; } = string.Empty;

        public string ElementName { get; set; } = string.Empty;

        /// <summary>
        /// Compare against SourceResolved or SourceOverridden below; the empty default matches
        /// neither of them.
        /// </summary>
        public string Source { get; set; } = string.Empty;

        public const string SourceResolved = "Resolved";
        public const string SourceOverridden = "Overridden";
    }
}
