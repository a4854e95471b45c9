namespace Gallerel.MonitoringAgent.WindowsServer.IISHost
{
    /// <summary>
    /// The agent's service name under IIS, the same as the Windows service host's.
    /// </summary>
    internal static class ServiceManager
    {
        internal const string ServiceName = "Windows Server";
    }
}
