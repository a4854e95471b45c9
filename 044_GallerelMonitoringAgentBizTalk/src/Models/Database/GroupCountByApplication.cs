/*
 * One row of a count grouped by application and service; ServiceType is nullable, so it can be
 * left unset.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models.Database
{
    public class GroupCountByApplication
    {
        public string Application { get; set; }
        public int Count { get; set; }
        public string ServiceName { get; set; }
        public SuspendedInstanceServiceType? ServiceType { get; set; }
    }
}
