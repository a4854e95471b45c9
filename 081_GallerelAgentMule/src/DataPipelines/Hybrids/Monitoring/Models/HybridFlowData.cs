/*
 * Holds a flow's name and desired status as plain settable strings.
 */
namespace Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.Models;

public class HybridFlowData
{
    public string Name { get; set; }
    public string DesiredStatus { get; set; }
}
