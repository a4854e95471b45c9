using System;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents an endpoint type, a system or instance configuration, e.g. Server or BizTalk
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Model.Config.Interfaces.ConfigCreatedChangedItem" />
    [Serializable()]
    public class EndPointType : ConfigCreatedChangedItem
    {
        /// <summary>
        /// Nothing is initialised here, so Name is null until it is set, even though it is
        /// Required.
        /// </summary>
        public EndPointType()
        {
        }

        /// <summary>
        /// Gets or sets the end point type id.
        /// </summary>
        /// <value>The end point type id.</value>
        public int EndPointTypeId { get; set; }

        /// <summary>
        /// Gets or sets the end point type name.
        /// </summary>
        /// <value>The name.</value>
        [global::System.ComponentModel.DataAnnotations.Required]
        [global::System.ComponentModel.DataAnnotations.StringLength(255)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Returns the ID of this configuration item, if set. >int.MinValue indicates a false/empty Id.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
        {
            // The id is never null. A type that has not been saved yet reports 0, not null.
            return this.EndPointTypeId;
        }

        /// <summary>
        /// Gets the type of the configuration item.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            // Lets generic config handling route this item without having to check its type.
            return ConfigItemTypes.EndPointType;
        }
    }
}
