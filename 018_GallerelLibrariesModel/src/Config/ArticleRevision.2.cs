/*
 * Captured article revisions: ArticleRevision holds one revision's header fields, composed content
 * and its length, and owns a list of ArticleRevisionPart rows. Each part carries its own content,
 * kind, section key, sort position and snippet slug. Parts starts as an empty list, so a revision
 * with no parts serializes as an empty array rather than null.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    [System.Serializable]
    public class ArticleRevision
    {
        public int ArticleRevisionId { get; set; }

        public int ArticleId { get; set; }

        public int RevisionNumber { get; set; }

        public ArticleRevisionReason Reason { get; set; }

        public string Title { get; set; }

        public ArticleContentType ContentType { get; set; }

        public int? DocumentProfileId { get; set; }

        public string DocumentProfileTitle { get; set; }

        public int ContentLength { get; set; }

        public string ComposedContent { get; set; }

        public string PartsSnapshot { get; set; }

        // The article's GenerationKey at capture time: null for editorial articles, or the
        // deterministic sync key for generated/shipped articles so unchanged re-sync matches.
        public string GenerationKey { get; set; }

        public Guid? CorrelationId { get; set; }

        public string CreatedBy { get; set; }

        public DateTime Created { get; set; }

        /// <summary>
        /// The initializer means a new revision can be enumerated without a null check. A null is
        /// only seen if a caller or deserializer assigns one.
        /// </summary>
        public List<ArticleRevisionPart> Parts { get; set; } = new List<ArticleRevisionPart>();
    }

    [System.Serializable]
    public class ArticleRevisionPart
    {
        public int PartId { get; set; }

        public string Name { get; set; }

        public DocumentProfilePartKind Kind { get; set; }

        public string SectionKey { get; set; }

        public int SortOrder { get; set; }

        public bool IsMasterContentPart { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// This defaults to Markdown. ArticleRevision.ContentType has no initializer, so it starts
        /// at the enum's zero value instead.
        /// </summary>
        public ArticleContentType ContentType { get; set; } = ArticleContentType.Markdown;

        public string SnippetSlug { get; set; }

        public bool IsRequired { get; set; }
    }
}
