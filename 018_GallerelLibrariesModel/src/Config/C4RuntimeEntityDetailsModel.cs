using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents typed repository entity details for runtime C4 UI usage.
/// </summary>
[global::System.Serializable]
public sealed class C4RuntimeEntityDetailsModel
{
   /// <summary>
   /// Gets the repository entity type.
   /// </summary>
   public C4NodeEntityType RepositoryEntityType { get; init; }

   /// <summary>
   /// Gets the repository entity identifier.
   /// </summary>
   public int RepositoryEntityId { get; init; }

   /// <summary>
   /// Gets the entity description for the runtime details panel.
   /// </summary>
   public string? EntityDescription { get; init; }

   /// <summary>
   /// Gets entity enrichment values (external URL, text labels, articles) used by the C4 viewer.
   /// </summary>
   public C4ViewModeNodeEnrichmentModel? Enrichment { get; init; }

   /// <summary>
   /// Per-entity-type operational summary surfaced to the
   /// "Selected item summary" panel. NULL when the resolver chain could not produce one
   /// (entity row absent, repository proxy unreachable, etc.); the panel renders an
   /// empty state in that case.
   /// Concrete shape depends on <see cref="RepositoryEntityType"/> — one of
   /// <see cref="C4SystemOperationalSummary"/>, <see cref="C4ServiceOperationalSummary"/>,
   /// <see cref="C4ContractOperationalSummary"/>, <see cref="C4DomainOperationalSummary"/>.
   /// </summary>
   public C4OperationalSummaryBase? OperationalSummary { get; init; }
}
