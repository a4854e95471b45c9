using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class CustomFieldType.
    /// </summary>
    [Serializable]
    public class CustomFieldType
    {
        /// <summary>
        /// Gets or sets the custom field type identifier.
        /// </summary>
        /// <value>The custom field type identifier.</value>
        public int? CustomFieldTypeId { get; set; }

        /// <summary>
        /// The CustomFieldTypeId of file values.
        /// </summary>
        public const int File = 2;
        
        /// <summary>
        /// Gets or sets the plugin GUID.
        /// </summary>
        /// <value>The plugin GUID.</value>
        public Guid? PluginGUID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }
        
        /// <summary>
        /// Gets or sets the web site.
        /// </summary>
        /// <value>The web site.</value>
        [Display(Name = "Web Site")]
        [StringLength(1024)]
        public string WebSite { get; set; }
        
        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public string Settings { get; set; }
        
        /// <summary>
        /// Gets or sets the settings schema.
        /// </summary>
        /// <value>The settings schema.</value>
        [IgnoreDataMember]
        public string SettingsSchema { get; set; }
        
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; set; }
        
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
