namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a full-text search candidate projected from article content and metadata.
/// </summary>
[global::System.Serializable]
public class ContentSearchCandidate
{
   /// <summary>
   /// Gets or sets the article identifier.
   /// </summary>
   public int ArticleId { get; set; }

   /// <summary>
   /// Gets or sets the article document type.
   /// </summary>
   public ArticleDocumentType DocumentType { get; set; }

   /// <summary>
   /// Gets or sets the article title.
   /// </summary>
   public string? Title { get; set; }

   /// <summary>
   /// Gets or sets the article slug.
   /// </summary>
   public string? Slug { get; set; }

   /// <summary>
   /// Gets or sets the article content.
   /// </summary>
   public string? Content { get; set; }

   /// <summary>
   /// Gets or sets the article content type.
   /// </summary>
   public ArticleContentType ContentType { get; set; }

   /// <summary>
   /// Gets or sets the document profile identifier.
   /// </summary>
   public int? DocumentProfileId { get; set; }

   /// <summary>
   /// Gets or sets the document generation source.
   /// </summary>
   public string? GenerationSource { get; set; }

   /// <summary>
   /// Gets or sets the last changed date.
   /// </summary>
   public DateTime Changed { get; set; }

   /// <summary>
   /// Gets or sets who changed the article.
   /// </summary>
   public string? ChangedBy { get; set; }

   /// <summary>
   /// Gets or sets a value indicating whether the article is deleted.
   /// </summary>
   public bool IsDeleted { get; set; }

   /// <summary>
   /// Gets or sets searchable article parts.
   /// </summary>
   public List<ContentSearchCandidatePart> Parts { get; set; } = [];

   /// <summary>
   /// Gets or sets searchable tags attached to the article.
   /// </summary>
   public List<ContentSearchCandidateTag> Tags { get; set; } = [];

   /// <summary>
   /// Gets or sets searchable metadata values attached to the article.
   /// </summary>
   public List<ContentSearchCandidateMetadata> MetadataValues { get; set; } = [];

   /// <summary>
   /// Gets or sets the total candidate count before result-size limiting.
   /// </summary>
   public int TotalCandidates { get; set; }
}
