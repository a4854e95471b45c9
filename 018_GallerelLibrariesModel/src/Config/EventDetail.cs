using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents the configuration of metadata about event detail
    /// </summary>
    [Serializable()]
    public class EventDetail : ConfigActiveDeletedItem
    {
        #region Constructor(s)
        /// <summary>
        /// Name and DisplayName stay null until set, even though both are Required.
        /// </summary>
        public EventDetail()
        {
        }
        #endregion

        #region Properties	

        /// <summary>
        /// Id
        /// </summary>
        /// <value>Detail id.</value>
        public int EventDetailId { get; set; }

        /// <summary>
        /// Technical name of the Event Detail
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.Required]
        public string Name { get; set; }

        /// <summary>
        /// Title to be shown in GUI
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.Required]
        public string DisplayName { get; set; }

        /// <summary>
        /// Description, help text
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The data type of the search field
        /// </summary>
        public SearchFieldDataType SearchFieldDataType { get; set; }

        /// <summary>
        /// The available operators for a search field. This contains the operator name (For media placeholder)
        /// </summary>
        public List<MathematicalOperator> MathematicalOperators { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// The search data type comes only from the technical Name, and SearchFieldDataType is
        /// ignored. A new detail field has to be added here, or it will be searched as Text.
        /// </summary>
        public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
        {

            // Matching is exact and case-sensitive. Unknown names fall to default and become Text.
            switch (this.Name)
            {
                // Counters and sequence numbers that can go beyond the int range.
                case "SequenceNo":
                case "EventNumber":
                case "LogStatusId":
                case "ServiceInstanceSequenceNo":
                    return KnownSearchFieldDataTypes.LongInteger;

                // Numeric codes and sizes that fit in 32 bits.
                case "AgentSourceId":
                case "ReceiptStatusId":
                case "ProcessingState":
                case "ProcessingTime":
                case "EndPointDirection":
                case "Size":
                    return KnownSearchFieldDataTypes.Integer;

                // These labels are listed only as documentation; default already covers them.
                case "ProcessName":
                case "EndPointURI":
                case "MessageTypeName":
                case "ProcessingUser":
                case "LogText":
                case "ProcessingMachineName":
                case "ProcessingModuleName":
                case "ProcessingModuleType":
                case "ApplicationInterchangeId":
                case "EndPointName":
                case "OriginalMessageTypeName":
                default:
                    return KnownSearchFieldDataTypes.Text;

                // Identifiers that are parsed and compared as GUIDs, not as text.
                case "MessageGuid":
                case "ServiceInstanceActivityId":
                case "EventId":
                case "LocalInterchangeId":
                    return KnownSearchFieldDataTypes.GUID;

                case "LogDateTime":
                    return KnownSearchFieldDataTypes.DateTimeWithOffset;

                // A flags value, so filters test bits instead of checking for equality.
                case "EventDirection":
                    return KnownSearchFieldDataTypes.BitwiseInteger;
            }
        }

        /// <summary>
        /// Returns the ID of this configuration item, if set. >int.MinValue indicates a false/empty Id.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            // The id is never null. An unsaved detail reports 0.
            return this.EventDetailId;
        }

        /// <summary>
        /// Gets the type of the configuration item.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.EventDetail;
        }
        #endregion
    }

}
