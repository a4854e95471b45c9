/*
 * Holds one documentation health finding as a serializable record of the rule, the article it
 * names, a detail text, the article's timestamps and optional link data.
 */
using System;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents one finding from a documentation health scan.
    /// </summary>
    [Serializable]
    public class DocumentationHealthFinding
    {
        public DocumentationHealthRule Rule { get; set; }

        public int ArticleId { get; set; }

        public string Title { get; set; }

        public string Slug { get; set; }

        public ArticleDocumentType DocumentType { get; set; }

        public string Detail { get; set; }

        public DateTime Changed { get; set; }

        public DateTime Created { get; set; }

        /// <summary>
        /// The three link fields are nullable, so a finding can carry no link at all.
        /// </summary>
        public int? LinkId { get; set; }

        public ArticleLinkEntityType? LinkEntityType { get; set; }

        public int? LinkEntityId { get; set; }
    }
}
