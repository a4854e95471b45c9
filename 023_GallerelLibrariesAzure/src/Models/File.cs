using System;

namespace Gallerel.Libraries.Azure.Models
{
    /// <summary>
    /// Contains information about a file in Azure Storage.
    /// </summary>
    public class File
    {
        /// <summary>
        /// Name of File
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// DateTime for the last modification 
        /// </summary>
        public DateTimeOffset? LastModifiedDate { get; set; }

        /// <summary>
        /// DateTime for the file creation 
        /// </summary>
        public DateTimeOffset? CreateDate { get; set; }

        /// <summary>
        /// Full name, as path and filename that uniquely identifies the file in the storage.
        /// </summary>
        public string FullPath { get; set; }
    }
}
