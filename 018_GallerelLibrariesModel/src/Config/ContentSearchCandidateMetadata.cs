namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents searchable custom metadata.
/// </summary>
[global::System.Serializable]
public class ContentSearchCandidateMetadata
{
   /// <summary>
   /// Gets or sets the custom value identifier.
   /// </summary>
   public int CustomValueId { get; set; }

   /// <summary>
   /// Gets or sets the metadata field name.
   /// </summary>
   public string? FieldName { get; set; }

   /// <summary>
   /// Gets or sets the metadata value.
   /// </summary>
   public string? Value { get; set; }
}
