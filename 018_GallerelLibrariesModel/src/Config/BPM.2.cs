/*
 * Diagram-level config item that groups connectors, lanes, phases and log views under one BPMId,
 * with a float width and height. GetItemId returns BPMId and the item reports ConfigItemTypes.BPM.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    [System.Serializable()]
    public class BPM : RepositoryItem
    {
        public BPM()
        {
            // New instances start active, before any caller sets IsActive.
            IsActive = true;
        }

        public int? BPMId { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public List<BPMConnector> Connectors { get; set; }

        public List<BPMLane> Lanes { get; set; }

        public List<BPMPhase> Phases { get; set; }

        public List<LogView> LogViews { get; set; }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.BPM;
        }

        public override int? GetItemId()
        {
            return BPMId;
        }
    }
}
