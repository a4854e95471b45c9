using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents the configuration of metadata about event comment
    /// </summary>
    [Serializable()]
    public class EventComment : ConfigActiveDeletedItem
    {
        #region Constructor(s)
        /// <summary>
        /// Name and DisplayName stay null until set, even though both are Required.
        /// </summary>
        public EventComment()
        {
        }
        #endregion

        #region Properties	

        /// <summary>
        /// Id
        /// </summary>
        /// <value>The event comment id.</value>
        public int EventCommentId { get; set; }

        /// <summary>
        /// Technical name of the Event Comment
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
        /// Chooses the search data type from Name alone and ignores SearchFieldDataType.
        /// </summary>
        public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
        {
            // The comparison is case-sensitive and exact. A different spelling falls through to
            // Text.
            switch (this.Name)
            {
                // These labels are listed only as documentation; default already returns Text.
                case "CreatedBy":
                case "Text":
                case "TextLatest":
                default:
                    return KnownSearchFieldDataTypes.Text;

                // Only the "Created" comment field is searched as a date with offset.
                case "Created":
                    return KnownSearchFieldDataTypes.DateTimeWithOffset;
            }
        }

        /// <summary>
        /// Returns the ID of this configuration item, if set. >int.MinValue indicates a false/empty Id.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            // The id is never null. An unsaved comment reports 0.
            return this.EventCommentId;
        }

        /// <summary>
        /// Gets the type of the configuration item.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.EventComment;
        }
        #endregion
    }
}
