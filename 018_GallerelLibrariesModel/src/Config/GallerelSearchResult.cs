using Gallerel.Libraries.Model.Config.Types;
using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a Gallerel search result item
    /// </summary>
    [Serializable]
    public class GallerelSearchResult
    {

        /// <summary>
        /// The id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The type
        /// </summary>
        public ConfigItemTypes Type { get; set; }

        /// <summary>
        /// The parent object id.
        /// </summary>
        public int? ParentId { get; set; }


        /// <summary>
        /// The name
        /// </summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// The description
        /// </summary>
        public string Description { get; set; } = string.Empty;
    }
}
