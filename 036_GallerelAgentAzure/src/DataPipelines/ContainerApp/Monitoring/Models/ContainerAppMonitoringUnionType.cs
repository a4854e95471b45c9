/*
 * Holds one message's batch: either a completion marker or lists of apps and environments, whose
 * empty defaults let the processor call Any and loop without null checks.
 */
namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Models;

/// <summary>
/// Point-in-time snapshot of all Container Apps and Container App Environments in scope.
/// </summary>
public class ContainerAppMonitoringUnionType
{
  /// <summary>
  /// True when the message signals that the initial collection has completed.
  /// </summary>
  public bool InitialCollectionComplete { get; set; } = false;

  public List<ContainerAppData> ContainerApps { get; set; } = [];

  public List<ContainerAppEnvironmentData> Environments { get; set; } = [];
}
