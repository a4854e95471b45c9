namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Contract-typed operational summary. Surfaced when the runtime resolves a Contract node
/// (today: collapsed C4 Components that wrap Contracts, plus any future direct Contract
/// element on a C4 diagram).
/// </summary>
[Serializable]
public sealed class C4ContractOperationalSummary : C4OperationalSummaryBase
{
   /// <summary>
   /// Number of transport-level Resource rows on the underlying contract entity
   /// (resolved from the first related Service when present).
   /// </summary>
   public int ResourceCount { get; init; }

   /// <summary>
   /// True when the LiveAction proxy is reachable AND has a <c>LiveActions</c> capability
   /// declared for this entity's MonitorItemType.
   /// </summary>
   public bool RemoteActionAvailable { get; init; }

   /// <summary>
   /// Number of Integrations attached to the underlying contract entity.
   /// </summary>
   public int IntegrationsCount { get; init; }

   /// <summary>
   /// Monitoring state of the Contract (for example OK, Warning or Error);
   /// reads NotConfigured when no state is known.
   /// </summary>
   public string MonitoringState { get; init; } = "NotConfigured";

   /// <summary>
   /// Name of the C4 service (the runtime parent container) owning this Contract, when the
   /// resolver context plumbs it down. NULL when the context is unavailable or the Contract
   /// element is not nested inside a service container.
   /// </summary>
   public string? ServiceName { get; init; }

   /// <summary>
   /// Name of the C4 system owning this Contract, when the resolver context plumbs it down.
   /// NULL when no containing system is known.
   /// </summary>
   public string? SystemName { get; init; }
}
