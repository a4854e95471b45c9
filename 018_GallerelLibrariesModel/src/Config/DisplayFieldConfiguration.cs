using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class DisplayFieldConfiguration.
    /// </summary>
    [Serializable]
    public class DisplayFieldConfiguration
    {
        /// <summary>
        /// Gets or sets the display field configuration identifier.
        /// </summary>
        /// <value>The display field configuration identifier.</value>
        public int? DisplayFieldConfigurationId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the display fields.
        /// </summary>
        /// <value>The display fields.</value>
        public List<DisplayField> DisplayFields { get; set; }

        /// <summary>
        /// Gets or sets the type of the view.
        /// </summary>
        /// <value>The type of the view.</value>
        public DisplayFieldViewType ViewType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        [global::System.ComponentModel.DefaultValue(true)]
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value><c>true</c> if this instance is deleted; otherwise, <c>false</c>.</value>
        [global::System.ComponentModel.DefaultValue(false)]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>The created by.</value>
        public string CreatedBy { get; set; }
        /// <summary>
        /// Gets or sets the created.
        /// </summary>
        /// <value>The created.</value>
        public DateTime Created { get; set; }
        /// <summary>
        /// Gets or sets the changed by.
        /// </summary>
        /// <value>The changed by.</value>
        public string ChangedBy { get; set; }
        /// <summary>
        /// Gets or sets the changed.
        /// </summary>
        /// <value>The changed.</value>
        public DateTime Changed { get; set; }
    }
}
