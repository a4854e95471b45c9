using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a defintion of a Resource in the Config Component.
    /// </summary>
    [Serializable]
    public class ResourceDetail : ConfigActiveDeletedItem
    {
        /// <summary>
        /// The constructor.
        /// </summary>
        public ResourceDetail() { }

        /// <summary>
        /// Represnt the Unique Resource Detail Id
        /// </summary>
        public int ResourceDetailId { get; set; }
        /// <summary>
        /// GetField or set the Name.
        /// </summary>
        /// <value>
        /// The Name.
        /// </value>
        [Required]
        public String Name { get; set; }
        /// <summary>
        /// GetField or set the displayname.
        /// </summary>
        /// <value>
        /// The displayname.
        /// </value>
        [Required]
        public String DisplayName { get; set; }

        /// <summary>
        /// GetField or set the Description.
        /// </summary>
        /// <value>
        /// The Description.
        /// </value>
        public String Description { get; set; }

        /// <summary>
        /// GetField or set the SearchFieldDataType.
        /// </summary>
        /// <value>
        /// The SearchFieldDataType.
        /// </value>
        public SearchFieldDataType SearchFieldDataType { get; set; }

        /// <summary>
        /// GetField or set the Math Action Types.
        /// </summary>
        /// <value>
        /// The Mathematical Operators.
        /// </value>
        public List<MathematicalOperator> MathematicalOperators { get; set; }

        /// <summary>
        /// GetField an Known SearchFieldDataType to use for dynamically generated List creation.
        /// </summary>
        /// <returns></returns>
        public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
        {
            // The match is exact and case sensitive on Name.
            switch (this.Name)
            {
                case "StatusCode":
                case "ErrorCode":
                    // Status and error codes are numeric columns.
                    return KnownSearchFieldDataTypes.Integer;
                case "Name":
                case "LogText":
                case "Description":
                    // Text columns are listed here but fall through to the same value as the
                    // default.
                    return KnownSearchFieldDataTypes.Text;
            }

            // Any name not listed is treated as text.
            return KnownSearchFieldDataTypes.Text;
        }

        /// <summary>
        /// GetField a the unique Id for the ResourceDetail object
        /// </summary>
        /// <returns>
        /// The unique identifier.
        /// </returns>
        public override Int32? GetItemId()
        {
            // Returns 0 rather than null for an unsaved detail, because the id is non-nullable.
            return this.ResourceDetailId;
        }

        /// <summary>
        /// GetField a the ConfigItemType. <see cref="ConfigItemTypes.ResourceDetail"/>
        /// </summary>
        /// <returns>
        /// <see cref="ConfigItemTypes.ResourceDetail"/>
        /// </returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            // Identifies this item as a resource detail.
            return ConfigItemTypes.ResourceDetail;
        }
    }
}
