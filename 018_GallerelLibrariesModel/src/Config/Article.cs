/*
 * Documentation article with a title, slug, content and format, a place in a parent hierarchy,
 * markers set by the generation engine, validity dates, and links to tags, resources, applications
 * and other configuration items. Articles published by a generation source carry GenerationSource,
 * GenerationKey and a JSON GenerationDefinition, while manual ones leave the engine markers null.
 * The article also serves as a custom metadata item, and Name maps onto Title for code that
 * expects a name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class Article : ConfigActiveDeletedItem, ICustomMetaDataItem
{
    public int? ArticleId { get; set; }

    [Required]
    [StringLength(256)]
    public string Title { get; set; }

    [Required]
    [StringLength(256)]
    public string Slug { get; set; }

    /// <summary>
    /// Content of the document.
    /// </summary>
    public string Content { get; set; }

    /// <summary>
    /// Gets or sets the content representation used by the UI.
    /// </summary>
    public ArticleContentType ContentType { get; set; } = ArticleContentType.Markdown;

    /// <summary>
    /// Gets or sets the document type.
    /// </summary>
    public ArticleDocumentType DocumentType { get; set; }

    /// <summary>
    /// Gets or sets the parent article id for hierarchy.
    /// </summary>
    public int? ParentId { get; set; }

    /// <summary>
    /// Engine-managed part marker. NULL for existing manual documents.
    /// </summary>
    public int? PartId { get; set; }

    /// <summary>
    /// Engine-managed profile marker. NULL for existing manual documents.
    /// </summary>
    public int? DocumentProfileId { get; set; }

    /// <summary>
    /// Engine-managed source template marker. NULL for existing manual documents.
    /// </summary>
    public int? SourceTemplateId { get; set; }

    /// <summary>
    /// Gets or sets the Article this row was cloned from.
    /// </summary>
    public int? ClonedFromArticleId { get; set; }

    /// <summary>
    /// Gets or sets the Document source identity.
    /// </summary>
    [StringLength(256)]
    public string GenerationSource { get; set; }

    /// <summary>
    /// Gets or sets the Document source-native generation key.
    /// </summary>
    [StringLength(256)]
    public string GenerationKey { get; set; }

    /// <summary>
    /// Gets or sets the generated document structure as JSON.
    /// </summary>
    public string GenerationDefinition { get; set; }

    /// <summary>
    /// Gets or sets the general validity start date.
    /// </summary>
    public DateTime? StartDate { get; set; }

    /// <summary>
    /// Gets or sets the general validity end date.
    /// </summary>
    public DateTime? EndDate { get; set; }

    public DateTime? ReviewDate { get; set; }

    // Not serialized: the JSON name ArticleTags is read by LegacyArticleTags.
    [JsonIgnore]
    public List<ArticleTag> ArticleTags { get; set; }

    #region Resichter

    public List<Tag> Tags { get; set; }

    /// <summary>
    /// One-way input alias for tags sent as ArticleTags, used only when <see cref="Tags"/> is empty.
    /// </summary>
    [JsonProperty("ArticleTags")]
    private List<Tag> LegacyArticleTags
    {
        // Write-only and private, so Newtonsoft.Json uses it only when reading JSON that has an
        // ArticleTags member, never when writing.
        set
        {
            // Order matters: if ArticleTags is read first while Tags is null, it fills Tags, but a
            // Tags member read later still replaces it; if a non-empty Tags is read first,
            // ArticleTags is ignored.
            if (value != null && (Tags == null || Tags.Count == 0))
            {
                Tags = value;
            }
        }
    }

    public List<Resource> Resources { get; set; }

    public List<Application> Applications { get; set; }

    public List<Category> Categories { get; set; }

    /// <summary>
    /// Model.Config.System names the configuration type, not the .NET System namespace.
    /// </summary>
    public List<Model.Config.System> Systems { get; set; }

    public List<Service> Services { get; set; }

    public List<Integration> Integrations { get; set; }

    public List<Contract> Contracts { get; set; }

    public List<MessageType> MessageTypes { get; set; }

    public List<EndPoint> EndPoints { get; set; }

    public List<Domain> Domains { get; set; }

    public bool? IsRelatedByResource { get; set; }

    public bool? IsRelatedByCategory { get; set; }

    public bool? IsRelatedByApplication { get; set; }

    public List<CustomMetaData> CustomMetaDatas { get; set; }

    #endregion Resichter

    /// <summary>
    /// Alias for <see cref="Title"/>.
    /// </summary>
    [JsonIgnore]
    public string Name
    {
        // Reads and writes Title directly, and is ignored by JSON so the value is serialized only
        // once, under Title.
        get => Title;
        set => Title = value;
    }

    /// <summary>
    /// Description and WebSite are ignored by JSON and have no link to any other field, so they
    /// never travel through JSON.
    /// </summary>
    [JsonIgnore]
    public string Description { get; set; }

    [JsonIgnore]
    public string WebSite { get; set; }

    public override int? GetItemId()
    {
        // Returns the nullable ArticleId; an article without an id yields null.
        return ArticleId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.Article;
    }

    /// <summary>
    /// Implements ICustomMetaDataItem by naming the Articles metadata repository.
    /// </summary>
    public CustomMetaDataRepositoryTypes GetCustomMetaDataRepositoryType()
    {
        return CustomMetaDataRepositoryTypes.Articles;
    }
}
