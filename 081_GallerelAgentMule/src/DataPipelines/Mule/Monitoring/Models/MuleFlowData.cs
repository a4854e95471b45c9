namespace Gallerel.Agent.Mule.DataPipelines.Mule.Monitoring.Models;

/// <summary>
/// Represents the data structure for a MuleSoft flow, including its name.
/// </summary>
public class MuleFlowData
{
  /// <summary>
  /// Gets or sets the name of the MuleSoft flow.
  /// </summary>
  public string Name { get; set; }
}
