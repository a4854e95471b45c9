using Gallerel.Libraries.Model.Config.Types;
using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a link between a Component in an Config system and an Article.
    /// </summary>
    [Serializable]
    public class RepositoryEntityInArticle
    {
        /// <summary>
        /// Represents the Unique Id for the link object.
        /// </summary>
        public int RepositoryEntityInArticleId { get; set; }

        /// <summary>
        /// Represents the Unique Id for the Article related to this link.
        /// </summary>
        public int ArticleId { get; set; }


        /// <summary>
        /// Represents the type of the Entity related to this link.
        /// </summary>
        public ArticleLinkEntityType EntityType { get; set; }
        /// <summary>
        /// Represents the Unique Id for the Entity related to this link.
        /// </summary>
        public int EntityId { get; set; }

        /// <summary>
        /// GetField the Origin of the link
        /// </summary>
        public C4LinkOriginType LinkOrigin { get; set; }

        /// <summary>
        /// GetField the User that created the link entry.
        /// </summary>
        public String CreatedBy { get; set; }

        /// <summary>
        /// GetField the Date Time for when the link object was created.
        /// </summary>
        public DateTime Created { get; set; }


        /// <summary>
        /// GetField name of the Entity that represent the Data
        /// </summary>
        public String EntityName { get; set; }


        /// <summary>
        /// GetField true if the Entity was Deleted (false or null) if not.
        /// </summary>
        public bool? EntityIsDeleted { get; set; }


        /// <summary>
        /// GetField the Unique Id of the Parent Entity that the Actual Entity is related to
        /// </summary>
        public int? EntityParentId { get; set; }


        /// <summary>
        /// GetField the slug of the article
        /// </summary>
        public String ArticleSlug { get; set; }

        /// <summary>
        /// GetField the Title of the article
        /// </summary>
        public String ArticleTitle { get; set; }

        /// <summary>
        /// GetField the ContentType
        /// </summary>
        public ArticleContentType? ContentType { get; set; }
        /// <summary>
        /// GetField the DocumentType
        /// </summary>
        public ArticleDocumentType? DocumentType { get; set; }
    }
}
