using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class CustomMetaDataFilter.
    /// </summary>
    [Serializable]
    public class CustomMetaDataFilter
    {
        /// <summary>
        /// Gets or sets the custom meta data identifier.
        /// </summary>
        /// <value>The custom meta data identifier.</value>
        public int CustomMetaDataId { get; set; }
        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        /// <value>The group.</value>
        public int Group { get; set; }
        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        public CustomMetaDataFilterOptions Options { get; set; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; } = string.Empty;
    }
}
