using System;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Ordered part on an article document profile (shared or per-article special content).
    /// </summary>
    [Serializable]
    public class DocumentProfilePart
    {
        /// <summary>
        /// Null until the part has been stored.
        /// </summary>
        public int? DocumentProfilePartId { get; set; }

        public int DocumentProfileId { get; set; }

        public int? SnippetArticleId { get; set; }

        public DocumentProfilePartKind Kind { get; set; }

        /// <summary>
        /// Both string fields are limited to 256 characters, checked by data-annotation validation.
        /// </summary>
        [StringLength(256)]
        public string SectionKey { get; set; }

        [StringLength(256)]
        public string Name { get; set; }

        public int SortOrder { get; set; }

        /// <summary>
        /// Editable part where the article's main Content is stored (Articles.Content FK on that article).
        /// </summary>
        public bool IsMasterContentPart { get; set; }

        public bool IsRequired { get; set; }

        /// <summary>
        /// New parts start active; IsDeleted defaults to false.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public bool IsDeleted { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? Created { get; set; }

        public string ChangedBy { get; set; }

        public DateTime? Changed { get; set; }
    }
}
