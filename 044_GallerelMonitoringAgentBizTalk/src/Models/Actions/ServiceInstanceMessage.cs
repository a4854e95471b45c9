/*
 * Pairs a service instance id with an optional message id that is null when absent.
 */
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Actions
{
    public class ServiceInstanceMessage
    {
        public Guid InstanceId { get; set; }
        public Guid? MessageId { get; set; }
    }
}
