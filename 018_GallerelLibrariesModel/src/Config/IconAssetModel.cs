using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents an installation-local inline SVG icon asset.
    /// </summary>
    [Serializable()]
    public class IconAssetModel
    {
        /// <summary>
        /// Gets or sets the row identifier.
        /// </summary>
        public int IconAssetId { get; set; }

        /// <summary>
        /// Gets or sets the technical asset name.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the category value.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the provenance file name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the sanitized SVG content.
        /// </summary>
        public string SvgContent { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the content type.
        /// </summary>
        public string ContentType { get; set; } = "image/svg+xml";

        /// <summary>
        /// Gets or sets the creator.
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the creation timestamp.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Gets or sets the last changer.
        /// </summary>
        public string ChangedBy { get; set; }

        /// <summary>
        /// Gets or sets the last changed timestamp.
        /// </summary>
        public DateTime Changed { get; set; }
    }
}
