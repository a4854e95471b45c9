/*
 * Abstract BaseUsage that adds the Name shared by named usage records.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public abstract class NamedUsage : BaseUsage
{
    public string Name { get; set; }
}
