using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// BizTalk Log Agent setting. EndPoints is a list of BizTalk EndPoint instances. If this list is empty that means that all endpoints are searched and updated. 
    /// MgmtDatabaseName is the management database name of BizTalk (eg BizTalkMgmtDb). MgmtServerName is the servername of the BizTalk mgmt service (eg localhost).
    /// </summary>
    public class BizTalkLogAgent : ConfigActiveDeletedItem
    {
        public int? BizTalkLogAgentId { get; set; }

        /// <summary>
        /// The log agent record that these BizTalk settings belong to.
        /// </summary>
        public LogAgent LogAgent { get; set; }

        /// <summary>
        /// Required and capped at 128 characters, like the other three database and server names.
        /// </summary>
        [Required]
        [StringLength(128)]
        public string MgmtDatabaseName { get; set; }

        [Required]
        [StringLength(128)]
        public string MgmtServerName { get; set; }

        /// <summary>
        /// The DTA pair is the source of tracked events and messages. It is used together with the
        /// two MaxNumberOf limits below.
        /// </summary>
        [Required]
        [StringLength(128)]
        public string DTADatabaseName { get; set; }

        [Required]
        [StringLength(128)]
        public string DTAServerName { get; set; }

        /// <summary>
        /// How often we sync LOB configuration of EndPoints in milliseconds.
        /// </summary>
        public int SyncEndPointsPollingInterval { get; set; }
        /// <summary>
        /// Should we synchronize BizTalk EndPoints to the monitor database configuration for all instances in one add-in (and register tracking info).
        /// </summary>
        public bool SyncEndPointsTracking { get; set; }

        /// <summary>
        /// How often we copy data from BizTalk DTA database in milliseconds.
        /// </summary>
        public int CopyTrackedEventsAndDataPollingInterval { get; set; }

        /// <summary>
        /// How many Tracked Events do we want to copy to monitordb? 0 means no limit.
        /// </summary>
        public int MaxNumberOfEvents { get; set; }

        /// <summary>
        /// How many Tracked Messages (with context values) do we want to copy to monitordb? 0 means no limit.
        /// </summary>
        public int MaxNumberOfDataRows { get; set; }

        public override int? GetItemId()
        {
            return BizTalkLogAgentId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Unknown;
        }
    }
}
