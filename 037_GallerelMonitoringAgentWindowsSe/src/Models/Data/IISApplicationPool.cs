/*
 * A named application pool carrying an integer status code.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class IISApplicationPool : NamedUsage
{
    public int Status { get; set; }
}
