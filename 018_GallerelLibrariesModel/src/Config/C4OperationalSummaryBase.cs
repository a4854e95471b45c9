namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Base class of the per-entity-type operational summary carried by runtime-entity-details
/// and runtime view-mode responses. Concrete subclasses
/// (<see cref="C4SystemOperationalSummary"/>, <see cref="C4ServiceOperationalSummary"/>,
/// <see cref="C4ContractOperationalSummary"/>, <see cref="C4DomainOperationalSummary"/>)
/// carry the cheap repository counts shown in the "Selected item summary"
/// (Systems / Services / Contracts / Integrations / ...).
/// </summary>
[Serializable]
public abstract class C4OperationalSummaryBase
{
   /// <summary>
   /// Number of distinct C4 diagrams that reference this entity.
   /// </summary>
   public int C4DiagramUsageCount { get; init; }

   /// <summary>
   /// Number of custom metadata values on the entity.
   /// </summary>
   public int CustomMetaDataCount { get; init; }
}
