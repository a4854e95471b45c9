/*
 * Holds one article: its title, slug and content, byte-coded content and document types, part
 * ordering, and optional start, end and review dates. It also has active and deleted flags, audit
 * fields and a byte-array Timestamp. Six collections link it to applications, tags, categories,
 * custom field values, repository entities and resources through join classes such as
 * ApplicationsInArticle and CategoriesInArticle.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class Article
{
    public int ArticleId { get; set; }

    /// <summary>
    /// These nullable ids have no navigation property in this class, so the rows they point to must
    /// be loaded separately by value.
    /// </summary>
    public int? ParentId { get; set; }

    public int? PartId { get; set; }

    public int? DocumentProfileId { get; set; }

    public int? SnippetArticleId { get; set; }

    public int? SourceTemplateId { get; set; }

    public int? ClonedFromArticleId { get; set; }

    public string? GenerationSource { get; set; }

    public string? GenerationKey { get; set; }

    public string? GenerationDefinition { get; set; }

    public string Title { get; set; } = null!;

    public string Slug { get; set; } = null!;

    /// <summary>
    /// This non-nullable string is initialised to null!, so it is null until assigned, like Title
    /// and Slug.
    /// </summary>
    public string Content { get; set; } = null!;

    /// <summary>
    /// This is a byte, so only values 0 to 255 fit; the class gives them no meaning.
    /// </summary>
    public byte ContentType { get; set; }

    public byte DocumentType { get; set; }

    public byte? PartKind { get; set; }

    public int? PartSortOrder { get; set; }

    public bool IsMasterContentPart { get; set; }

    public bool IsRequired { get; set; }

    public DateTime? StartDate { get; set; }

    public DateTime? EndDate { get; set; }

    public DateTime? ReviewDate { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public DateTime Changed { get; set; }

    public string ChangedBy { get; set; } = null!;

    public byte[] Timestamp { get; set; } = null!;

    public virtual ICollection<ApplicationsInArticle> ApplicationsInArticles { get; set; } = new List<ApplicationsInArticle>();

    public virtual ICollection<ArticleTagsInArticle> ArticleTagsInArticles { get; set; } = new List<ArticleTagsInArticle>();

    public virtual ICollection<CategoriesInArticle> CategoriesInArticles { get; set; } = new List<CategoriesInArticle>();

    public virtual ICollection<CustomFieldsInArticle> CustomFieldsInArticles { get; set; } = new List<CustomFieldsInArticle>();

    public virtual ICollection<RepositoryEntitiesInArticle> RepositoryEntitiesInArticles { get; set; } = new List<RepositoryEntitiesInArticle>();

    public virtual ICollection<ResourcesInArticle> ResourcesInArticles { get; set; } = new List<ResourcesInArticle>();
}
