using System;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class DisplayField.
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Model.Config.Interfaces.StandardItem" />
    [Serializable]
    public class DisplayField : StandardItem
    {
        public CustomMetaData CustomMetaData { get; set; }

        /// <summary>
        /// Removes the custom metadata, for callers who may not read it.
        /// </summary>
        public void RedactCustomMetaData() => CustomMetaData = null;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [StringLength(256)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the display field identifier.
        /// </summary>
        /// <value>The display field identifier.</value>
        public int? DisplayFieldId { get; set; }
        
        /// <summary>
        /// Gets or sets the type of the display field.
        /// </summary>
        /// <value>The type of the display field.</value>
        public DisplayFieldType DisplayFieldType { get; set; }
        /// <summary>
        /// Gets or sets the search field.
        /// </summary>
        /// <value>The search field.</value>
        public SearchField SearchField { get; set; }
        /// <summary>
        /// Gets or sets the event detail.
        /// </summary>
        /// <value>The event detail.</value>
        public EventDetail EventDetail { get; set; }
        /// <summary>
        /// Gets or sets the event comment.
        /// </summary>
        /// <value>The event comment.</value>
        public EventComment EventComment { get; set; }
        /// <summary>
        /// Gets or sets the repository.
        /// </summary>
        /// <value>The repository.</value>
        public Repository Repository { get; set; }
        /// <summary>
        /// Gets or sets the resource detail.
        /// </summary>
        /// <value>The resource detail.</value>
        public ResourceDetail ResourceDetail { get; set; }
        /// <summary>
        /// Gets or sets the resource dynamic value.
        /// </summary>
        /// <value>The resource dynamic value.</value>
        public ResourceDynamicValue ResourceDynamicValue { get; set; }
        /// <summary>
        /// Gets or sets the mapify field.
        /// </summary>
        /// <value>The mapify field.</value>
        public MapifyField MapifyField { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        /// <value>The order.</value>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the artifact renaming.
        /// </summary>
        /// <value>The artifact renaming.</value>
        [Display(Name = "Artifact Renaming")]
        [StringLength(256)]
        public string ArtifactRenaming { get; set; }

        /// <summary>
        /// Gets the item identifier.
        /// </summary>
        /// <returns>System.Nullable&lt;System.Int32&gt;.</returns>
        public override int? GetItemId()
        {
            // Returns the display field id used by shared item handling; it is null for fields
            // that have not been stored.
            return DisplayFieldId;
        }

        /// <summary>
        /// Gets the config item type.
        /// </summary>
        /// <returns>ConfigItemTypes.</returns>
        public override ConfigItemTypes GetConfigItemType() { return ConfigItemTypes.DisplayField;  }
    }
}
