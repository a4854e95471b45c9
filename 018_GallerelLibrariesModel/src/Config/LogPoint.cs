/*
 * LogPoint links one endpoint to one message type. It carries that link's metrics, the number of
 * metric values and the first and last time a value was seen, and reports itself to the config
 * base as a LogPoint item keyed by LogPointId. LogPointsQuery holds the options for listing log
 * points: a filter text, direction, time range, ordering, page size and page number, and whether
 * deleted items are included.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a link between one EndPoint and MessageType.
    /// </summary>
    [Serializable]
    public class LogPoint : ConfigCreatedChangedItem
    {
        /// <summary>
        /// Gets or sets unique Id.
        /// </summary>
        public int? LogPointId { get; set; }

        /// <summary>
        /// Gets or set EndPoint.
        /// </summary> 
        public EndPoint EndPoint { get; set; }

        /// <summary>
        /// Gets or set MessageType.
        /// </summary>
        public MessageType MessageType { get; set; }

        /// <summary>
        /// Gets or sets list of Metrics for this Logpoint.
        /// 
        /// The metrics collected by Gallerel.
        /// </summary>
        public List <Metric> Metrics { get; set; }

        /// <summary>
        /// Gets or sets the number of Metric Values for this Logpoint.
        /// </summary>
        public long Count { get; set; }

        /// <summary>
        /// Gets or sets the first Metric Value for this Logpoint.
        /// </summary>
        public DateTime? FirstSeen { get; set; }

        /// <summary>
        /// Gets or sets the last Metric Value for this Logpoint.
        /// </summary>
        public DateTime? LastSeen { get; set; }

        /// <summary>
        /// Gets type of ConfigItem.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.LogPoint;
        }

        /// <summary>
        /// Gets item Id.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            // Null until LogPointId is assigned.
            return this.LogPointId;
        }
    }

    /// <summary>
    /// Represents Logpoint Query Options used in web ui.
    /// </summary>
    public class LogPointsQuery
    {
        /// <summary>
        /// Gets or set the Filter to be used when querying Logpoints.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Gets or set the Direction of the Logpoint.
        /// </summary>
        public int? Direction { get; set; }

        /// <summary>
        /// Gets or set the DateTime Start.
        /// </summary>
        public DateTime? DateTimeStart { get; set; }

        /// <summary>
        /// Gets or set the DateTime End.
        /// </summary>
        public DateTime? DateTimeEnd { get; set; }

        /// <summary>
        /// Gets or set the Order By expression.
        /// </summary>
        public string OrderBy { get; set; }

        /// <summary>
        /// NumberOfItems and Page start at -1 rather than 0 when a caller leaves them unset.
        /// </summary>
        public int NumberOfItems { get; set; } = -1;

        public int Page { get; set; } = -1;

        /// <summary>
        /// Deleted log points are included unless a caller turns this off.
        /// </summary>
        public bool IncludeDeleted { get; set; } = true;
    }
}
