/*
 * Holds a hybrid server's name and status as settable strings.
 */
namespace Gallerel.Agent.Mule.DataPipelines.Hybrids.Monitoring.Models;

public class HybridServerData
{
    public string Name { get; set; }
    public string Status {  get; set; }
}
