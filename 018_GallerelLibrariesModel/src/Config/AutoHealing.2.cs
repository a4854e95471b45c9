using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// A config item that contains values about Filter and Action whenever a Monitor StatusCode change occur.
    /// </summary>
    [Serializable()]
    public class AutoHealing : ConfigActiveDeletedItem
    {
        /// <summary>
        /// Null until the rule is stored. GetItemId returns it.
        /// </summary>
        public int? AutoHealingId { get; set; }

        /// <summary>
        /// The Monitored Resource.
        /// </summary>
        public int ResourceId { get; set; }

        /// <summary>
        ///  Status eg Paused.
        /// </summary>
        public MonitorStatusCode StatusCode { get; set; }

        /// <summary>
        /// The Action Name.
        /// </summary>
        public Guid Action { get; set; }

        /// <summary>
        /// Display text for the Action Guid, kept with the rule so lists need not resolve the
        /// action.
        /// </summary>
        public string ActionDisplayName { get; set; }

        /// <summary>
        /// Number of attempts to change Monitored Resource state.
        /// </summary>
        public int Attempts { get; set; }

        /// <summary>
        /// Time Interval in ms.
        /// </summary>
        public int TimeInterval { get; set; }

        /// <summary>
        /// When did Agent last attempt change Monitored Resource state?
        /// </summary>
        public DateTime? LastAttempt { get; set; }

        /// <summary>
        /// Number of attempts made by Gallerel Agent.
        /// </summary>
        public int UsedAttempts { get; set; }

        /// <summary>
        /// Additional filter values. Eg. AppDomainName=GallerelService.exe for Action RecycleAppDomain on Monitored Resource ResourceId.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Agent State.
        /// </summary>
        public AutoHealingState State { get; set; }

        // Result message.
        public string ResultMessage { get; set; }

        /// <summary>
        /// Each rule ties one ResourceId and StatusCode to an Action. UsedAttempts is counted
        /// against Attempts, with TimeInterval in milliseconds between tries.
        /// </summary>
        public override int? GetItemId()
        {
            return AutoHealingId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.AutoHealing;
        }

        public bool PostponeAlerts { get; set; }
    }
}
