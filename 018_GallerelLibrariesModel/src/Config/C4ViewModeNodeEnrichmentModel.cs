namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents node enrichment values shown in view mode.
/// </summary>
[global::System.Serializable]
public class C4ViewModeNodeEnrichmentModel
{
   /// <summary>
   /// Gets the total number of node tags.
   /// </summary>
   public int TagCount { get; init; }

   /// <summary>
   /// Gets article tags linked to the node.
   /// </summary>
   public List<C4ViewModeArticleTagEntryModel> ArticleTags { get; init; } = [];

   /// <summary>
   /// Gets linked node articles.
   /// </summary>
   public List<C4NodeArticleLinkModel> ArticleLinks { get; init; } = [];

   /// <summary>
   /// Gets the number of custom metadata values.
   /// </summary>
   public int CustomMetaDataCount { get; init; }

   /// <summary>
   /// Gets an optional external URL.
   /// </summary>
   public string? ExternalUrl { get; init; }

   /// <summary>
   /// Gets a value indicating whether a LiveAction proxy is configured for the
   /// C4 Model (ApiURL / ApiUsername / ApiAuthorizationToken all populated).
   /// View-Mode hides any remote action UI until all three are set.
   /// </summary>
   public bool HasRemoteActions { get; init; }
}
