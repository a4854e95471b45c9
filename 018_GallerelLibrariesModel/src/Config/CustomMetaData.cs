using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class CustomMetaData.
    /// </summary>
    [Serializable]
    public class CustomMetaData : StandardItem
    {
        /// <summary>
        /// Gets or sets the custom meta data identifier.
        /// </summary>
        /// <value>The custom meta data identifier.</value>
        public int? CustomMetaDataId { get; set; }

        /// <summary>
        /// Gets or sets the repository types.
        /// </summary>
        /// <value>The repository types.</value>
        public CustomMetaDataRepositoryTypes RepositoryTypes { get; set; }
        
        /// <summary>
        /// Gets or sets the repository types required.
        /// </summary>
        /// <value>The repository types required.</value>
        public CustomMetaDataRepositoryTypes RepositoryTypesRequired { get; set; }
        
        /// <summary>
        /// Gets or sets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        public CustomMetaDataType DataType { get; set; }
        
        /// <summary>
        /// Gets or sets the custom values.
        /// </summary>
        /// <value>The custom values.</value>
        public List<CustomValue> CustomValues { get; set; }

        /// <summary>
        /// Gets the item identifier.
        /// </summary>
        /// <returns>System.Nullable&lt;System.Int32&gt;.</returns>
        public override int? GetItemId()
        {
            // Identifies this metadata by CustomMetaDataId; it is null until the item has been
            // stored.
            return CustomMetaDataId;
        }

        /// <summary>
        /// Gets the config item type.
        /// </summary>
        /// <returns>ConfigItemTypes.</returns>
        public override ConfigItemTypes GetConfigItemType() { return ConfigItemTypes.CustomMetaData;  }
    }
}
