using System;

using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Reverse lookup: "Which articles use this entity?" (C4 entity → articles).
/// Denormalized for efficient querying and display purposes.
/// </summary>
[Serializable]
public class RepositoryEntityInArticle
{
    /// <summary>
    /// Unique identifier for the link (Primary Key)
    /// </summary>
    public int RepositoryEntityInArticleId { get; set; }

    /// <summary>
    /// ID of the linking article
    /// </summary>
    public int ArticleId { get; set; }

    /// <summary>
    /// Type of C4 entity being referenced (Category, Application, Resource, MonitorView, TrackingProfile, ActivityMonitoringProfile, Alarm)
    /// IMPORTANT: For filtering "archived" vs "not archived", check related entity.IsDeleted property.
    /// Example: entity.IsDeleted = false → not archived; entity.IsDeleted = true → archived
    /// </summary>
    public ArticleLinkEntityType EntityType { get; set; }

    /// <summary>
    /// ID of the referenced entity
    /// </summary>
    public int EntityId { get; set; }

    /// <summary>
    /// How the link was determined (Gallerel_Human_Technical_Writer = human curated, Gallerel_System = Gallerel, A_I_LLM_Exstraction = AI suggested)
    /// </summary>
    public C4LinkOriginType LinkOrigin { get; set; }

    /// <summary>
    /// Created info (username who created this link)
    /// </summary>
    public string CreatedBy { get; set; }

    /// <summary>
    /// When the link was created
    /// </summary>
    public DateTime Created { get; set; }

    // Denormalized extension properties (for display purposes, not persisted to DB)

    /// <summary>
    /// Name of the referenced entity (Resource name, Category name, etc.)
    /// Populated by GetRepositoryEntityInArticle* methods for efficient display
    /// </summary>
    public string EntityName { get; set; }

    /// <summary>
    /// True if the entity is archived (soft-deleted). Populated by the repository-entity lookups
    /// so that "referenced articles" lists can filter soft-deleted reference links (REC-002).
    /// Null for link rows that have no typed entity (ComponentId or Alarm).
    /// </summary>
    public bool? EntityIsDeleted { get; set; }

    /// <summary>
    /// Parent entity id for ViewerItem-type entities (e.g. the Resource id for a MonitorView row).
    /// Null where not applicable.
    /// </summary>
    public int? EntityParentId { get; set; }

    /// <summary>
    /// Slug of the referenced article. Populated by GetRepositoryEntityInArticle*
    /// methods so callers can link back to the referencing article.
    /// </summary>
    public string ArticleSlug { get; set; }

    /// <summary>
    /// Title of the referenced article. Populated alongside <see cref="ArticleSlug"/>.
    /// </summary>
    public string ArticleTitle { get; set; }

    /// <summary>
    /// Content type of the referenced/entity-linking article (Pattern or ActiveSolution).
    /// Populated by GetRepositoryEntityInArticle* and GetActiveSolution* so that list rows
    /// and hard-delete impact rows can show the content-type pill. May be null for link rows
    /// that have no article (items referenced directly via a C4 Packaging link).
    /// </summary>
    public ArticleContentType? ContentType { get; set; }

    /// <summary>
    /// Document type of the referenced/entity-linking article (Solution, Reference or
    /// Addendum). Populated alongside <see cref="ContentType"/>. May be null for link rows
    /// with no article. ADR-590.
    /// </summary>
    public ArticleDocumentType? DocumentType { get; set; }
}
