/*
 * Holds one automatic recovery rule for a monitored resource: a status code, an action with its
 * display name, the attempts allowed and their interval, and a filter, plus the running attempt
 * count, last attempt time, state and result message. It takes part in the active/deleted config
 * pattern by reporting its own id and item type through the two overrides.
 */
using System.Text.Json.Serialization;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class AutoHealing : ConfigActiveDeletedItem
    {
        public int? AutoHealingId { get; set; }

        public int ResourceId { get; set; }

        public MonitorStatusCode StatusCode { get; set; }

        public Guid Action { get; set; }

        public string ActionDisplayName { get; set; }

        public int Attempts { get; set; }

        public int TimeInterval { get; set; }

        public DateTime? LastAttempt { get; set; }

        public int UsedAttempts { get; set; }

        public string Filter { get; set; }

        public AutoHealingState State { get; set; }

        public string ResultMessage { get; set; }

        // --- Override for Active/Deleted Pattern ---
        public override int? GetItemId()
        {
            // Null until the rule has been stored and given an id.
            return AutoHealingId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return Gallerel.Libraries.Model.Config.Types.ConfigItemTypes.AutoHealing;
        }
        // --- End Override ---

        public bool PostponeAlerts { get; set; }
    }
}
