using System;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class Domain.
    /// </summary>
    [Serializable]
    public class Domain : RepositoryItem
    {
        /// <summary>
        /// New domains start active, so the constructor sets IsActive explicitly.
        /// </summary>
        public Domain()
        {
            IsActive = true;
        }

        /// <summary>
        /// Gets or sets the domain identifier.
        /// </summary>
        /// <value>The domain identifier.</value>
        public int? DomainId { get; set; }

        /// <summary>
        /// C4 component type for this domain container (e.g. Service Domain vs System Boundary).
        /// </summary>
        public int? ComponentTypeId { get; set; }

        /// <summary>
        /// The component type display fields are filled in from ComponentTypeId.
        /// </summary>
        public string ComponentTypeName { get; set; }

        public int? ComponentTypeIconSource { get; set; }

        public string ComponentTypeIconReference { get; set; }

        public string ComponentTypeDescription { get; set; }

        public string ComponentTypeCategory { get; set; }

        /// <summary>
        /// Default C4 visual grouping when drawing a system on a diagram assigned to this domain.
        /// </summary>
        public int? DefaultBoundaryType { get; set; }

        /// <summary>
        /// Used together with DefaultBoundaryType.
        /// </summary>
        public string DefaultTypeLabel { get; set; }

        /// <summary>
        /// Number of diagram artifacts assigned to this domain (Boundaries + Statics), when populated by the API.
        /// </summary>
        public int DiagramUsageCount { get; set; }

        /// <summary>
        /// Gets the config item type.
        /// </summary>
        /// <returns>ConfigItemTypes.</returns>
        public override ConfigItemTypes GetConfigItemType() { return ConfigItemTypes.Domain; }

        /// <summary>
        /// Gets the item identifier.
        /// </summary>
        /// <returns>System.Nullable&lt;System.Int32&gt;.</returns>
        public override int? GetItemId()
        {
            // Identifies the domain by DomainId; it is null until the domain has been stored.
            return DomainId;
        }
    }
}
