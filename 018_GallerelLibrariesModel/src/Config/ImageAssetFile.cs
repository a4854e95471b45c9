using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents an installation-local image asset file (for example image/jpeg or image/png).
    /// </summary>
    /// <seealso cref="IconAssetModel" />
    [Serializable()]
    public class ImageAssetFile
    {
        /// <summary>
        /// Gets or sets the archived flag for this image.
        /// </summary>
        /// <value><c>true</c> if archived; otherwise, <c>false</c>.</value>
        public bool IsArchived { get; set; }

        /// <summary>
        /// Gets or sets the title for the image.
        /// </summary>
        /// <value>The title of the image.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the image description.
        /// </summary>
        /// <value>The image description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the alternative text that describes the image for accessibility purposes (screen readers, etc.) when the image cannot be displayed.
        /// </summary>
        /// <value>The image alt text.</value>
        public string AltText { get; set; }

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the content type.
        /// </summary>
        /// <value>The content type.</value>
        public string ContentType { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the image copyright text.
        /// </summary>
        /// <value>The image copyright text.</value>
        public string CopyrightText { get; set; }

        /// <summary>
        /// Gets or sets the copyright URL (can be used in GUI as a link next to the copyright text).
        /// </summary>
        /// <value>The copyright URL.</value>
        public string CopyrightUrl { get; set; }

        /// <summary>
        /// Gets or sets the file.
        /// </summary>
        /// <value>The file.</value>
        public byte[] File { get; set; } = Array.Empty<byte>();
    }
}
