namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings
{
    /// <summary>
    /// Settings model naming the Windows Event Log source; Name stays null unless configured.
    /// </summary>
    public class SourceOptions
    {
        /// <summary>
        /// The source name, the Windows Event Log Source.
        /// </summary>
        public string Name { get; set; }
    }
}
