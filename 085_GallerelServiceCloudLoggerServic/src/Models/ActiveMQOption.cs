/*
 * Holds the connection and identity values that one ActiveMQ consumer needs, and derives queue
 * names from them. Each name appends the customer tenant and environment to either a configured
 * prefix or a default one. With no EventQueue, tenant "T1" and environment "TEST" give
 * "BASELINE.LOGGING.EVENT.T1.TEST".
 */
using System;
using System.Xml.Serialization;

namespace Gallerel.Service.CloudLoggerService.Models
{
    class ActiveMQOption
    {
        public string ConnectionString { get; set; }

        public string Password { get; set; }

        public bool UseAuthentication { get; set; }

        public string Username { get; set; }

        public int LogAgentValueId { get; set; }

        public string OriginalMessageTypeName { get; set; }

        /// <summary>
        /// Internal setters allow assignment only inside this assembly, as in CheckQueueWorkItem's
        /// object initializer.
        /// </summary>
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
