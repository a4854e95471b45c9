using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class CustomMetaDataItemResult.
    /// Implements the <see cref="Gallerel.Libraries.Model.Config.CustomMetaDataItem" />
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Model.Config.CustomMetaDataItem" />
    [Serializable]
    public class CustomMetaDataItemResult : CustomMetaDataItem
    {
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public int Status { get; set; }
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }
    }
}
