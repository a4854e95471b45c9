using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// A registry product (service, contract, or system) used to resolve a message-log endpoint participant.
    /// </summary>
    [Serializable]
    public class DynamicLogViewCandidate
    {
        /// <summary>
        /// Gets or sets the registry primary key.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the C4 icon source discriminator when available.
        /// </summary>
        public int? ComponentTypeIconSource { get; set; }

        /// <summary>
        /// Gets or sets the C4 icon reference token when available.
        /// </summary>
        public string ComponentTypeIconReference { get; set; }
    }
}
