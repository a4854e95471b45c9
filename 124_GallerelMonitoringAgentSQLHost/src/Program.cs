using System.ServiceProcess;

namespace Gallerel.MonitoringAgent.SQLHost
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Blocks until the service stops; it works only when started by the service control
            // manager.
            ServiceBase.Run(new SQLHostWindowsService());
        }
    }
}
