/*
 * Settings models for choosing queues: SpecificQueue adds a queue name and description to the
 * inherited MsmqQuotaTimeLimit settings, and ExcludeName holds one name; all strings default to
 * empty.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models.Settings
{
    using System.Collections.Generic;

    public class SpecificQueue : MsmqQuotaTimeLimit
    {
        /// <summary>
        /// Queue name
        /// </summary>
        public string Name { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;
    }

    public class ExcludeName
    {
        public string Name { get; set; } = string.Empty;
    }
}
