using System;
using Azure.Messaging.ServiceBus.Administration;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// Rules
    /// </summary>
    public class RuleDescription
    {
        /// <summary>
        /// Rule description action
        /// </summary>
        public RuleAction Action { get; set; }

        /// <summary>
        /// Filter belonging to the action
        /// </summary>
        public RuleFilter Filter { get; set; }

        /// <summary>
        /// Name describing the rule
        /// </summary>
        public string Name { get; set; }
    }
}
