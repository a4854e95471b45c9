namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents compact enrichment state for runtime presentation.
/// </summary>
[global::System.Serializable]
public class C4ViewModeEnrichmentSummaryModel
{
   /// <summary>
   /// Gets the total number of tags associated with the diagram.
   /// </summary>
   public int TagCount { get; init; }

   /// <summary>
   /// Gets the article tags associated with the diagram.
   /// </summary>
   public List<C4ViewModeArticleTagEntryModel> ArticleTags { get; init; } = [];

   /// <summary>
   /// Gets the number of custom metadata values.
   /// </summary>
   public int CustomMetaDataCount { get; init; }

   /// <summary>
   /// Gets a value indicating whether an external link exists.
   /// </summary>
   public bool HasExternalLink { get; init; }

   /// <summary>
   /// Gets the external URL.
   /// </summary>
   public string? ExternalUrl { get; init; }
}
