using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a resolved runtime step for diagram animation.
/// </summary>
[global::System.Serializable]
public class C4RuntimeStepModel
{
   /// <summary>
   /// Gets the runtime step identifier.
   /// </summary>
   [JsonProperty("RuntimeStepId")]
   public int C4RuntimeStepId { get; set; }

   /// <summary>
   /// Gets the diagram identifier.
   /// </summary>
   public int C4DiagramId { get; set; }

   /// <summary>
   /// Gets the sequence order.
   /// </summary>
   public int StepOrder { get; set; }

   /// <summary>
   /// Gets the source diagram node identifier.
   /// </summary>
   [JsonProperty("SourceNodeId")]
   public int SourceC4DiagramNodeId { get; set; }

   /// <summary>
   /// Gets the target diagram node identifier.
   /// </summary>
   [JsonProperty("TargetNodeId")]
   public int TargetC4DiagramNodeId { get; set; }

   /// <summary>
   /// Gets the optional step label.
   /// </summary>
   public string? Label { get; set; }

   /// <summary>
   /// Gets the optional protocol/technology label for the traversed link.
   /// </summary>
   public string? Technology { get; set; }

   /// <summary>
   /// Gets a value indicating whether this step is a response.
   /// </summary>
   public bool IsResponse { get; set; }
}
