/*
 * Bundles one IBM MQ connection with the service's tenant, environment and identifiers, and is
 * built fresh for each run of CheckIBMMQueueWorkItem. Queue names follow the same rule as
 * ActiveMQOption: a configured prefix, or a default when blank, then tenant and environment.
 * BatchQueue "LOGS" with tenant "T1" and environment "TEST" gives "LOGS.T1.TEST".
 */
using Gallerel.Service.CloudLoggerService.Models.Settings;

namespace Gallerel.Service.CloudLoggerService.Models
{
    class IBMMQOption
    {
        public IBMMQ IBMMQ { get; set; }

        public int LogAgentValueId { get; set; }

        public string OriginalMessageTypeName { get; set; }

        public int EndPointTypeId { get; internal set; }

        public string Environment { get; internal set; }

        public string CustomerTenant { get; internal set; }

        public string EventQueue { get; set; }

        public string BatchQueue { get; set; }

        public string GetEventQueueName()
        {
            if (string.IsNullOrWhiteSpace(EventQueue))
            {
                return $"BASELINE.LOGGING.EVENT.{CustomerTenant}.{Environment}";
            }

            return $"{EventQueue}.{CustomerTenant}.{Environment}";
        }

        public string GetBatchQueueName()
        {
            if (string.IsNullOrWhiteSpace(BatchQueue))
            {
                return $"BASELINE.LOGGING.EVENT.BATCH.{CustomerTenant}.{Environment}";
            }

            return $"{BatchQueue}.{CustomerTenant}.{Environment}";
        }


    }
}
