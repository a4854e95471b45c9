using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a request to replace a link target.
/// </summary>
[Serializable]
public class C4LinkReplaceRequest
{
   /// <summary>
   /// Gets or sets the new target diagram identifier.
   /// </summary>
   public int NewTargetDiagramId { get; set; }

   /// <summary>
   /// Gets or sets an optional new link type.
   /// </summary>
   public C4DiagramLinkType? NewLinkType { get; set; }
}
