/*
 * An on/off flag with an optional description for a settings entry.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings
{
    public class BasicOptions
    {
        public bool Enabled { get; set; }
        public string? Description { get; set; }
    }
}
