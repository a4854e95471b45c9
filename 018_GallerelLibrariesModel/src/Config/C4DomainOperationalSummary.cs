namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Domain-typed operational summary. Surfaced when the runtime resolves a Domain entity.
/// </summary>
[Serializable]
public sealed class C4DomainOperationalSummary : C4OperationalSummaryBase
{
   /// <summary>
   /// Number of Integrations linked to the Domain.
   /// </summary>
   public int IntegrationsCount { get; init; }

   /// <summary>
   /// Number of Services linked to the Domain.
   /// </summary>
   public int ServicesCount { get; init; }
}
