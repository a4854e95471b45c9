/*
 * Holds settings for one MSMQ source: server, queue, dead-letter queue and consumer count, plus
 * the shared base settings.
 */
using System.Collections.Generic;

using Gallerel;
using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;

namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    public class MsmqConfiguration : BaseConfiguration
    {
        public string Server { get; set; }
        public string Queue { get; set; }
        public string DeadLetterQueue { get; set; }
        public int ActiveConsumers { get; set; }
    }
}
