/*
 * Holds a simple on/off switch and a free-text description.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class BasicOptions
{
    public bool Enabled { get; set; }
    public string Description { get; set; }
}
