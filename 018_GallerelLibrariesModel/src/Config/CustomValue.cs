using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Validation;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class CustomValue.
    /// </summary>
    /// <seealso cref="ConfigActiveDeletedItem" />
    [Serializable]
    public class CustomValue : ConfigActiveDeletedItem
    {
        /// <summary>
        /// Gets or sets the custom value identifier.
        /// </summary>
        /// <value>The custom value identifier.</value>
        public int? CustomValueId { get; set; }
        
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [Required(AllowEmptyStrings = true)]
        public string Value { get; set; }
        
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
        /// Gets or sets the file base64.
        /// </summary>
        [RequiredIf("FileChanged")]
        public string FileBase64 { get; set; }

        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the file.
        /// </summary>
        public byte[] File { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [file changed].
        /// </summary>
        public bool FileChanged { get; set; }

        /// <summary>
        /// Gets or sets the type of the value.
        /// </summary>
        /// <value>The type of the value.</value>
        public CustomFieldType ValueType { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(null)]
        public int? Size { get; set; }

        /// <summary>
        /// Gets the item identifier.
        /// </summary>
        /// <returns>System.Nullable&lt;System.Int32&gt;.</returns>
        public override int? GetItemId()
        {
            // Identifies the value by CustomValueId; because FileBase64 is only required when
            // FileChanged is set, an unchanged file can be saved without resending it.
            return CustomValueId;
        }

        /// <summary>
        /// Gets the config item type.
        /// </summary>
        /// <returns>ConfigItemTypes.</returns>
        public override ConfigItemTypes GetConfigItemType() { return ConfigItemTypes.CustomValue; }
    }

    /// <summary>
    /// Class CustomValueExtention.
    /// </summary>
    public static class CustomValueExtention
    {
        /// <summary>
        /// The image content types.
        /// </summary>
        public static List<string> imageContentTypes = new List<string>() { "image/png","image/jpeg","image/gif","image/bmp" };

        /// <summary>
        /// Determines whether [is content type web safe image].
        /// </summary>
        /// <param name="customValue">The custom value.</param>
        /// <returns><c>true</c> if the content type is a web-safe image format; otherwise, <c>false</c>.</returns>
        public static bool IsContentTypeWebSafeImage(this CustomValue customValue)
        {
            // Lowercases the content type so "IMAGE/PNG" matches "image/png"; a null ContentType
            // becomes Contains(null), which returns false.
            return imageContentTypes.Contains(customValue.ContentType?.ToLower());
        }
    }
}
