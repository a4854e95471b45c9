using Gallerel.Libraries.Model.Config.Types;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a node-level article document link for runtime details.
/// </summary>
[global::System.Serializable]
public class C4NodeArticleLinkModel
{
   /// <summary>
   /// Gets the node article link identifier.
   /// </summary>
   [JsonProperty("NodeArticleLinkId")]
   public int C4DiagramNodeArticleId { get; init; }

   /// <summary>
   /// Gets the C4 diagram node identifier.
   /// </summary>
   [JsonProperty("NodeId")]
   public int C4DiagramNodeId { get; init; }

   /// <summary>
   /// Gets the linked article identifier.
   /// </summary>
   public int ArticleId { get; init; }

   /// <summary>
   /// Gets the resolved article title.
   /// </summary>
   public string ArticleTitle { get; init; } = string.Empty;

   /// <summary>
   /// Gets the content type identifier.
   /// </summary>
   public byte ContentType { get; init; }

   /// <summary>
   /// Gets how this article was attached to the node.
   /// </summary>
   public C4LinkOriginType LinkOrigin { get; init; }

   /// <summary>
   /// Gets the deterministic inferred-match reason when <see cref="LinkOrigin"/> is Inferred; otherwise null.
   /// </summary>
   public string? InferredReason { get; init; }
}
