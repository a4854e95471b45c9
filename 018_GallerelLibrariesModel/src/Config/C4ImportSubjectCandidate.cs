using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents a candidate entity that the import dialog offers when resolving the diagram subject.
/// </summary>
[Serializable]
public class C4ImportSubjectCandidate
{
   /// <summary>
   /// Gets or sets the C4 node entity type value for the candidate.
   /// </summary>
   public int EntityType { get; set; }

   /// <summary>
   /// Gets or sets the Service or System CLR entity ID.
   /// </summary>
   public int EntityId { get; set; }

   /// <summary>
   /// Gets or sets the display name of the candidate entity.
   /// </summary>
   public string EntityName { get; set; } = string.Empty;

   /// <summary>
   /// Gets or sets the entity type to suggest when creating a C4Item stub for this subject.
   /// Only set for Mermaid boundary imports where the boundary provides a type hint.
   /// </summary>
   public C4NodeEntityType? SubjectEntityType { get; set; }

   /// <summary>
   /// Gets or sets the entity ID to suggest when creating a C4Item stub for this subject.
   /// Only set alongside <see cref="SubjectEntityType"/>.
   /// </summary>
   public int? SubjectEntityId { get; set; }

   /// <summary>
   /// Gets or sets the Mermaid boundary alias this candidate was derived from, if any.
   /// Lets the C4Item create dialog pull existing matching entities for the boundary.
   /// </summary>
   public string? BoundaryAlias { get; set; }
}
