/*
 * Pairs a job identifier with its count of consecutive failed runs.
 */
namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    public class JobConsecutiveFails
    {
        public System.Guid JobId { get; set; }
        public int ConsecutiveFails { get; set; }
    }
}
