namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a searchable article part.
/// </summary>
[global::System.Serializable]
public class ContentSearchCandidatePart
{
   /// <summary>
   /// Gets or sets the part article identifier.
   /// </summary>
   public int PartArticleId { get; set; }

   /// <summary>
   /// Gets or sets the definition kind, when the part has a SectionPartDefinition.
   /// </summary>
   public byte? DefinitionKind { get; set; }

   /// <summary>
   /// Gets or sets the common part kind, when installed.
   /// </summary>
   public byte? PartKind { get; set; }

   /// <summary>
   /// Gets or sets the part name.
   /// </summary>
   public string? Name { get; set; }

   /// <summary>
   /// Gets or sets the section key.
   /// </summary>
   public string? SectionKey { get; set; }

   /// <summary>
   /// Gets or sets the part content.
   /// </summary>
   public string? Content { get; set; }

   /// <summary>
   /// Gets or sets the part content type.
   /// </summary>
   public ArticleContentType ContentType { get; set; }

   /// <summary>
   /// Gets or sets the sort order.
   /// </summary>
   public int SortOrder { get; set; }
}
