/*
 * Sealed summary for a resolved Service node, adding Service-specific counts, a remote-action
 * flag, a monitoring state string and a direction code to the usage and metadata counts it
 * inherits from C4OperationalSummaryBase. All properties are init-only, so a summary is fixed once
 * built. MonitoringState keeps "NotConfigured" and Direction keeps -1 unless the builder sets
 * them. The static MapStatusCode turns a numeric monitoring code into the string form that
 * MonitoringState holds.
 */
namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Service-typed operational summary. Surfaced when the runtime resolves a Service node.
/// </summary>
[Serializable]
public sealed class C4ServiceOperationalSummary : C4OperationalSummaryBase
{
   /// <summary>
   /// Number of transport-level Resource rows on the Service.
   /// </summary>
   public int ResourceCount { get; init; }

   /// <summary>
   /// True when the LiveAction proxy is reachable AND has a <c>LiveActions</c> capability
   /// declared for this entity's MonitorItemType.
   /// </summary>
   public bool RemoteActionAvailable { get; init; }

   /// <summary>
   /// Monitoring state of the Service, as produced by <see cref="MapStatusCode"/>
   /// (OK / Warning / Error / Unavailable / ConnectionError); reads NotConfigured when this
   /// Service has no provisioned monitoring workload or no state has been observed yet.
   /// </summary>
   public string MonitoringState { get; init; } = "NotConfigured";

   /// <summary>
   /// Monitoring direction of the Service (0=Receive, 1=Send); -1 when the Service has no
   /// provisioned monitoring workload.
   /// </summary>
   public int Direction { get; init; } = -1;

   /// <summary>
   /// Number of transport contracts (physical contracts) linked to the Service.
   /// </summary>
   public int TransportContractsCount { get; init; }

   /// <summary>
   /// Number of BPM definitions linked to the Service (helper view reached through the Service).
   /// </summary>
   public int BpmsCount { get; init; }

   /// <summary>
   /// Number of Integrations linked to the Service (helper view reached through the Service).
   /// </summary>
   public int IntegrationsCount { get; init; }

   /// <summary>
   /// Maps a Service monitoring state code (0..4, -1 for NotConfigured)
   /// to its string form.
   /// </summary>
   /// <param name="statusCode">Monitoring state code.</param>
   /// <returns>The canonical state identifier.</returns>
   public static string MapStatusCode(int statusCode)
   {
      // Codes 0 to 4 map to their own names and -1 maps to "NotConfigured". Any other value falls
      // to the default arm and reads as "Error", so 5 or -2 gives "Error", while 3 gives
      // "Unavailable".
      return statusCode switch
      {
         0 => "OK",
         1 => "Warning",
         2 => "Error",
         3 => "Unavailable",
         4 => "ConnectionError",
         -1 => "NotConfigured",
         _ => "Error", // fail-closed default — unknown code reads as Error, never OK
      };
   }
}
