/*
 * Base of the threshold classes, giving each a free-text Description.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class DataThreshold
{
    public string Description { get; set; }
}
