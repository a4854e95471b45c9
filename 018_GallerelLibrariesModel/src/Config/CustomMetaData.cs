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
        /// The custom metadata types a Mapify search can compare values of.
        /// </summary>
        public static readonly HashSet<CustomMetaDataType> MapifySearchableTypes = [CustomMetaDataType.TextField, CustomMetaDataType.Select, CustomMetaDataType.Number, CustomMetaDataType.Date, CustomMetaDataType.DateTime];

        /// <summary>
        /// How a value of the type is compared: numbers as numbers, dates as dates, the rest as text.
        /// </summary>
        public static KnownSearchFieldDataTypes GetKnownSearchFieldDataType(CustomMetaDataType dataType) => dataType switch
        {
            CustomMetaDataType.Number => KnownSearchFieldDataTypes.Double,
            CustomMetaDataType.Date or CustomMetaDataType.DateTime => KnownSearchFieldDataTypes.DateTimeWithOffset,
            _ => KnownSearchFieldDataTypes.Text,
        };

        /// <summary>
        /// Types whose values are picked from the definition's options.
        /// </summary>
        public static bool IsPickedInMapify(CustomMetaDataType dataType) => dataType is CustomMetaDataType.Select or CustomMetaDataType.MultiSelect;

        public SearchFieldDataType SearchFieldDataType { get; set; }

        public IList<MathematicalOperator> MathematicalOperators { get; set; }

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
