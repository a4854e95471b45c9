namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// System-typed operational summary. Surfaced when the runtime resolves a System node.
/// </summary>
[Serializable]
public sealed class C4SystemOperationalSummary : C4OperationalSummaryBase
{
   /// <summary>
   /// Number of Integrations linked to the System.
   /// </summary>
   public int IntegrationsCount { get; init; }

   /// <summary>
   /// Number of Services linked to the System.
   /// </summary>
   public int ServicesCount { get; init; }

   /// <summary>
   /// Number of Contracts linked to the System.
   /// </summary>
   public int ContractsCount { get; init; }

   /// <summary>
   /// True when remote actions are available for this entity.
   /// </summary>
   public bool RemoteActionAvailable { get; init; }
}
