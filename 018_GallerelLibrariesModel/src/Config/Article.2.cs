using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Article configuration item for Article Directory.
    /// </summary>
    [Serializable()]
    public class Article : ConfigActiveDeletedItem, ICustomMetaDataItem
    {
        public Article()
        {
        }

        /// <summary>
        /// Null until the article is stored. GetItemId returns this value as the item's identity.
        /// </summary>
        public int? ArticleId { get; set; }

        [Required]
        [StringLength(256)]
        public string Title { get; set; }

        [Required]
        [StringLength(256)]
        public string Slug { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// Decides which of PartId and DocumentProfileId apply. PartId is for Snippet and
        /// DocumentProfileId is for Document.
        /// </summary>
        public ArticleDocumentType DocumentType { get; set; }

        public int? ParentId { get; set; }

        // For DocumentType = Snippet: the container ArticleId it belongs to.
        public int? PartId { get; set; }

        // For DocumentType = Document: the profile whose outline is being assembled.
        public int? DocumentProfileId { get; set; }

        // If set, the template article this document was cloned from.
        public int? SourceTemplateId { get; set; }

        // If set, the exact source cloned to create this article/document.
        public int? ClonedFromArticleId { get; set; }

        // System-owned artifact provenance. Empty means editorial Article content.
        [StringLength(256)]
        public string GenerationSource { get; set; }

        /// <summary>
        /// Provenance key paired with GenerationSource. ArticleRevision copies it at capture time
        /// so an unchanged re-sync can match.
        /// </summary>
        [StringLength(256)]
        public string GenerationKey { get; set; }

        public string GenerationDefinition { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Declared with new, so this list hides the base Resources member. Code holding the item
        /// as its base type sees the base member, not this list.
        /// </summary>
        public new List<Resource> Resources { get; set; }

        public List<Application> Applications { get; set; }

        public List<Category> Categories { get; set; }

        /// <summary>
        /// Defaults to Markdown, so a new article has a content type before anything sets one.
        /// </summary>
        public ArticleContentType ContentType { get; set; } = ArticleContentType.Markdown;

        public bool? IsRelatedByResource { get; set; }

        public bool? IsRelatedByCategory { get; set; }

        public bool? IsRelatedByApplication { get; set; }

        public List<CustomMetaData> CustomMetaDatas { get; set; }

        // Derived from Title — never serialize to avoid reverse-copy into Title.
        [Newtonsoft.Json.JsonIgnore]
        public new string Name
        {
            // Reads and writes Title, so assigning Name overwrites Title.
            get => Title; set => Title = value;
        }

        /// <summary>
        /// Excluded from JSON, like WebSite, so these values do not travel with a serialized
        /// article.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string WebSite { get; set; }

        public override int? GetItemId()
        {
            return ArticleId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Article;
        }

        /// <summary>
        /// Tells the custom metadata store which repository CustomMetaDatas belong to.
        /// </summary>
        public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType()
        {
            return CustomMetaDataRepositoryTypes.Articles;
        }
    }
}
