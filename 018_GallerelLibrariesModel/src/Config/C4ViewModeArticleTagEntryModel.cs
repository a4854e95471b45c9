namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a single article tag entry for view-mode enrichment display.
/// </summary>
[global::System.Serializable]
public class C4ViewModeArticleTagEntryModel
{
   /// <summary>
   /// Gets the article tag identifier.
   /// </summary>
   public int ArticleTagId { get; init; }

   /// <summary>
   /// Gets the tag display name.
   /// </summary>
   public string Name { get; init; } = string.Empty;
}
