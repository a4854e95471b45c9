using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class CustomField.
    /// </summary>
    [Serializable]
    public class CustomField : StandardItem
    {
        /// <summary>
        /// Gets or sets the custom field identifier.
        /// </summary>
        /// <value>The custom field identifier.</value>
        public int? CustomFieldId { get; set; }

        /// <summary>
        /// Gets or sets the value type.
        /// </summary>
        /// <value>The value type.</value>
        public CustomFieldType ValueType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [single value].
        /// </summary>
        /// <value><c>true</c> if [single value]; otherwise, <c>false</c>.</value>
        [global::System.ComponentModel.DefaultValue(false)]
        public bool SingleValue { get; set; } = false;

        /// <summary>
        /// Gets or sets the custom values.
        /// </summary>
        /// <value>The custom values.</value>
        public IList<CustomValue> CustomValues { get; set; }

        /// <summary>
        /// Gets the item identifier.
        /// </summary>
        /// <returns>System.Nullable&lt;System.Int32&gt;.</returns>
        public override int? GetItemId()
        {
            // Returns the id that the shared StandardItem code uses to identify this field; it
            // stays null until the field has been stored.
            return CustomFieldId;
        }

        /// <summary>
        /// Gets the config item type.
        /// </summary>
        /// <returns>ConfigItemTypes.</returns>
        public override ConfigItemTypes GetConfigItemType() { return ConfigItemTypes.CustomField;  }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomField"/> class.
        /// </summary>
        public CustomField() { }
    }
}
