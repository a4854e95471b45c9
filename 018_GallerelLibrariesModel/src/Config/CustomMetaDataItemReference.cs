using System;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Class CustomMetaDataItemReference.
    /// </summary>
    [Serializable]
    public class CustomMetaDataItemReference
    {
        /// <summary>
        /// Gets or sets the type of the repository.
        /// </summary>
        /// <value>The type of the repository.</value>
        public CustomMetaDataRepositoryTypes RepositoryType { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get; set; }
    }
}
