using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a candidate target diagram for auto-link creation.
/// </summary>
[Serializable]
public class C4LinkCandidateModel
{
   /// <summary>
   /// Gets or sets the target diagram identifier.
   /// </summary>
   public int TargetDiagramId { get; set; }

   /// <summary>
   /// Gets or sets the target diagram name.
   /// </summary>
   public string DiagramName { get; set; } = string.Empty;

   /// <summary>
   /// Gets or sets the target diagram type.
   /// </summary>
   public C4DiagramType DiagramType { get; set; }

   /// <summary>
   /// Gets or sets the target diagram type name.
   /// </summary>
   public string DiagramTypeName { get; set; } = string.Empty;

   /// <summary>
   /// Gets or sets the target set identifier.
   /// </summary>
   public int C4DiagramSetId { get; set; }

   /// <summary>
   /// Gets or sets the target set name.
   /// </summary>
   public string SetName { get; set; } = string.Empty;

   /// <summary>
   /// Gets or sets a summary of the target diagram scope entity.
   /// </summary>
   public string ScopeEntitySummary { get; set; } = string.Empty;

   /// <summary>
   /// Gets or sets the suggested link type.
   /// </summary>
   public C4DiagramLinkType SuggestedLinkType { get; set; }

   /// <summary>
   /// Gets or sets the canonical match code (for example, LOGICAL-NODE-TO-CONTEXT).
   /// </summary>
   public string MatchCode { get; set; } = string.Empty;

   /// <summary>
   /// Gets or sets the human-readable match explanation.
   /// </summary>
   public string MatchExplanation { get; set; } = string.Empty;

   /// <summary>
   /// Gets or sets the rank tier (1=fine-grained LogicalNode, 2=coarse entity, 3=context fallback, 4=name similarity).
   /// Lower tier means more specific match; within a tier higher diagram-type specificity comes first.
   /// </summary>
   public int RankTier { get; set; }

   /// <summary>
   /// Gets or sets the provenance classification for this suggestion.
   /// Repository-bound suggestions come from canonical C4Item anchor matching.
   /// EnterpriseArchitectureMatch suggestions are fuzzy endpoint-name similarity fallbacks.
   /// </summary>
   public C4LinkSourceType LinkSourceType { get; set; } = C4LinkSourceType.RepositoryBound;

   /// <summary>
   /// Gets or sets a short, display-friendly label for LinkSourceType (e.g. "repository-bound" or "name matching").
   /// </summary>
   public string LinkSourceLabel { get; set; } = "repository-bound";
}
