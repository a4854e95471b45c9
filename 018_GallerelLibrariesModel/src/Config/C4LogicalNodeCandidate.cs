using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a minimal C4 node row used when importing BPM output nodes as logical members.
/// </summary>
[Serializable]
public class C4LogicalNodeCandidate
{
   /// <summary>
   /// Gets or sets the diagram node identifier associated with the output node.
   /// </summary>
   [JsonProperty("NodeId")]
   public int C4DiagramNodeId { get; set; }

   /// <summary>
   /// Gets or sets the diagram identifier containing the node.
   /// </summary>
   public int C4DiagramId { get; set; }

   /// <summary>
   /// Gets or sets the display name shown in diagram and import UI.
   /// </summary>
   public string? DisplayName { get; set; }

   /// <summary>
   /// Gets or sets the C4 element kind value for the node.
   /// </summary>
   public int C4ElementKind { get; set; }

   /// <summary>
   /// Gets or sets the diagram name containing the node.
   /// </summary>
   public string? DiagramName { get; set; }
}
