using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// Runtime policy used by SharedFile validation and sharing.
    /// </summary>
    public class SharedFilePolicy
    {
        /// <summary>
        /// Gets or sets the default link target used when outbound sharing is not explicitly specified.
        /// </summary>
        public SharedFileLinkTarget DefaultLinkTarget { get; set; }

        /// <summary>
        /// Gets or sets the default delivery behavior used when outbound sharing is not explicitly specified.
        /// </summary>
        public SharedFileDeliveryBehavior DefaultDeliveryBehavior { get; set; }

        /// <summary>
        /// Gets or sets allowed MIME types for Source&lt;-&gt;SourceExternalShare.
        /// </summary>
        public List<string> AllowedMimeTypes { get; set; } = new List<string>();
    }
}
