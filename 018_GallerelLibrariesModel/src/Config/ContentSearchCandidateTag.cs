namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a searchable article tag.
/// </summary>
[global::System.Serializable]
public class ContentSearchCandidateTag
{
   /// <summary>
   /// Gets or sets the tag identifier.
   /// </summary>
   public int TagId { get; set; }

   /// <summary>
   /// Gets or sets the tag name.
   /// </summary>
   public string? Name { get; set; }
}
