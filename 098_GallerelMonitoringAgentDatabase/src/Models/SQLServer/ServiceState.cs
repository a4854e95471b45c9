/*
 * Pairs a service name with its status, which is nullable and may stay unset.
 */
namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    public class ServiceState
    {
        public string Name { get; set; }

        public ServiceStatus? Status { get; set; }
    }
}
