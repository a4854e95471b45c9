/*
 * Carries the settings one tracking agent needs to reach the Mgmt and DTA databases, each named by
 * a required server and database name of at most 128 characters, along with the polling intervals
 * and batch limits used for endpoint syncing and for copying tracked events and data. The
 * attribute rules only take effect where DataAnnotations validation is run on the object.
 */
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;


namespace Gallerel.Libraries.Model.Config
{
    public class BizTalkLogAgent : ConfigActiveDeletedItem
    {
        public int? BizTalkLogAgentId { get; set; }

        public LogAgent LogAgent { get; set; }

        [Required]
        [StringLength(128)]
        public string MgmtDatabaseName { get; set; }
        
        [Required]
        [StringLength(128)]
        public string MgmtServerName { get; set; }

        [Required]
        [StringLength(128)]
        public string DTADatabaseName { get; set; }

        [Required]
        [StringLength(128)]
        public string DTAServerName { get; set; }

        public int SyncEndPointsPollingInterval { get; set; }
        public bool SyncEndPointsTracking { get; set; }
        public int CopyTrackedEventsAndDataPollingInterval { get; set; }

        public int MaxNumberOfEvents { get; set; }

        public int MaxNumberOfDataRows { get; set; }

        // --- Override Methods ---
        public override int? GetItemId()
        {
            // Null until the agent has been stored and given an id.
            return BizTalkLogAgentId;
        }

        public override ConfigItemTypes GetConfigItemType() 
        {
            return ConfigItemTypes.Unknown;
        }
        // --- End Override Methods ---
    }
}
