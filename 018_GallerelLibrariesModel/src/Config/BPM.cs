/*
 * Describes a business process map as a canvas size plus its connectors, lanes, phases and log
 * views, and reports its id and item type to the repository base class. BPMComparer treats two
 * maps as equal by BPMId alone, for use with sets, dictionaries and LINQ distinct operations.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class BPM : RepositoryItem
    {
        public BPM()
        {
            // New maps start active; a deserializer that calls this constructor keeps that value
            // unless the payload sets it.
            this.IsActive = true;
        }

        public int? BPMId { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public List<BPMConnector> Connectors { get; set; }

        public List<BPMLane> Lanes { get; set; }

        public List<BPMPhase> Phases { get; set; }

        public List<LogView> LogViews { get; set; }

        // --- Override Methods ---
        public override ConfigItemTypes GetConfigItemType()
        {
            return Model.Config.Types.ConfigItemTypes.BPM;
        }

        public override int? GetItemId()
        {
            return BPMId;
        }
        // --- End Override Methods ---
    }

    public class BPMComparer : IEqualityComparer<BPM>
    {
        public bool Equals(BPM x, BPM y)
        {
            // Catches the same reference, including two nulls, before any property is read.
            if (x == y) return true;
            if (x == null || y == null) return false;
            // Ids compare as nullable ints, so two unsaved maps whose BPMId is null count as
            // equal.
            return x.BPMId == y.BPMId;
        }

        public int GetHashCode(BPM obj)
        {
            // A null BPMId hashes to 0, which agrees with the equality rule above.
            return obj.BPMId.GetHashCode();
        }
    }
}
