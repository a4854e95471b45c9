using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Reusable C4 element type metadata. Built-in rows keep <see cref="IsBuiltIn"/> set to true so sync can merge updates.
    /// </summary>
    [Serializable()]
    public class C4ComponentTypeModel
    {
        /// <summary>
        /// Identifier stored as TypeId in exports and APIs.
        /// </summary>
        [JsonProperty("TypeId")]
        public int C4ComponentTypeId { get; set; }

        /// <summary>
        /// Display name shown in diagram palettes (alias Name).
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Optional help text for architects.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Optional C4Model folder or grouping label.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Named Iconify set or external URL when using iconify.
        /// </summary>
        public IconSourceType IconSource { get; set; }

        /// <summary>
        /// Iconify name (e.g. ds:message-queue) or absolute HTTPS URL.
        /// </summary>
        public string IconReference { get; set; }

        /// <summary>
        /// When true, the row is seeded from shipped C4Model catalog files.
        /// </summary>
        public bool IsBuiltIn { get; set; }

        /// <summary>
        /// Palette sorting order (lower first).
        /// </summary>
        [Range(0, int.MaxValue, ErrorMessage = "Sort order must be zero or a positive number.")]
        public int SortOrder { get; set; }

        /// <summary>
        /// Audit fields recording who created and last changed the type, and when.
        /// </summary>
        public string CreatedBy { get; set; }

        public DateTime Created { get; set; }

        public string ChangedBy { get; set; }

        public DateTime Changed { get; set; }
    }
}
