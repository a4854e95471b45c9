using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Key metadata for the LogAgent Categories - Normally a BizTalk Host - Allowing for proper grouping of data.
    /// </summary>
    [Serializable]
    public class LogAgentCategory
    {
        /// <summary>
        /// Id.
        /// </summary>
        public int LogAgentCategoryId { get; set; }

        /// <summary>
        /// Get - Id of the LogAgent.
        /// </summary>
        public int LogAgentId { get; set; }

        /// <summary>
        /// Get Id for the object for the actual instance in the destination database.
        /// </summary> 
        public int LogAgentCategoryValueId { get; set; }

        /// <summary>
        /// Get or sets Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Get or sets Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Get or sets Web Site url.
        /// </summary>
        public string WebSite { get; set; }

        /// <summary>
        /// Who created the metadata (Gallerel Backup).
        /// </summary>
        public int CreatedBy { get; set; }

        /// <summary>
        /// When was the metadata created (Gallerel Backup).
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Who changed the metadata (Gallerel Backup).
        /// </summary>
        public int ChangedBy { get; set; }

        /// <summary>
        /// When was the metadata changed (Gallerel Backup).
        /// </summary>
        public DateTime Changed { get; set; }
    }
}
