using System.ComponentModel.DataAnnotations;

using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config.Interfaces
{
    /// <summary>
    /// Represents a base configuration item that stores standard properties such as name, description, and web site.
    /// </summary>
    /// <remarks>StandardNoneIsDeletedItem is an abstract class designed to be inherited by specific configuration types that require at least the standard metadata fields (name, description, web site). It simplifies the implementation of configuration objects that need to expose or persist these properties. This class does not enforce any additional configuration logic and is intended to be extended as needed.</remarks>
    public abstract class StandardNoneIsDeletedItem : ConfigCreatedChangedItem, IStandardNoneIsDeletedItem
    {
        /// <summary>
        /// Gets or sets the name of the item.
        /// </summary>
        [Required]
        [global::System.ComponentModel.DataAnnotations.StringLength(256)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a description that provides additional details about the item.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the URL of the web site associated with this entity.
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.Display(Name = "Web Site")]
        [global::System.ComponentModel.DataAnnotations.StringLength(1024)]
        public string WebSite { get; set; }
    }
}
