using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Payload for saving the ordered parts of a document profile.
    /// </summary>
    [Serializable]
    public class DocumentProfilePartsSaveRequest
    {
        /// <summary>
        /// The list order and each item's SortOrder together describe the new part order.
        /// </summary>
        public List<DocumentProfilePartSaveItem> Parts { get; set; } = new List<DocumentProfilePartSaveItem>();
    }

    /// <summary>
    /// One part in a document profile parts save request.
    /// </summary>
    [Serializable]
    public class DocumentProfilePartSaveItem
    {
        /// <summary>
        /// Null marks a new part; a value refers to an existing part.
        /// </summary>
        public int? DocumentProfilePartId { get; set; }

        public DocumentProfilePartKind Kind { get; set; }

        public string SectionKey { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Used only for parts that draw on a snippet article.
        /// </summary>
        public int? SnippetArticleId { get; set; }

        public int SortOrder { get; set; }

        public bool IsMasterContentPart { get; set; }

        public bool IsRequired { get; set; }
    }
}
