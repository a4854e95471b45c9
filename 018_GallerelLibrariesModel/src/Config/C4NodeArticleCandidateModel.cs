namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents an article option shown during node-level article linking.
/// </summary>
[global::System.Serializable]
public class C4NodeArticleCandidateModel
{
   /// <summary>
   /// Gets the article identifier.
   /// </summary>
   public int ArticleId { get; init; }

   /// <summary>
   /// Gets the article title.
   /// </summary>
   public string Title { get; init; } = string.Empty;

   /// <summary>
   /// Gets the article tag names.
   /// </summary>
   public List<string> Tags { get; init; } = [];
}
