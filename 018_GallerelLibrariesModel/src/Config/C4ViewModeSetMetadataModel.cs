namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents set metadata for runtime header context.
/// </summary>
[global::System.Serializable]
public class C4ViewModeSetMetadataModel
{
   /// <summary>
   /// Gets the set identifier.
   /// </summary>
   public int C4DiagramSetId { get; init; }

   /// <summary>
   /// Gets the C4 model set name.
   /// </summary>
   public string Name { get; init; } = string.Empty;

   /// <summary>
   /// Gets the C4 model set description.
   /// </summary>
   public string? Description { get; init; }
}
