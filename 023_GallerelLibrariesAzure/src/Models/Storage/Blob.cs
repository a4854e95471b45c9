using System;

namespace Gallerel.Libraries.Azure.Models.Storage
{
    /// <summary>
    /// Represents a Blob in Azure Storage
    /// </summary>
    public class Blob
    {
        /// <summary>
        /// Name of the file or folder
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Hack to display as file/folder
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Time the file was last modified
        /// </summary>
        public DateTimeOffset? LastModifiedDate { get; set; }
        
        /// <summary>
        /// Creation date of file
        /// </summary>
        public DateTimeOffset? CreateDate { get; set; }

        /// <summary>
        /// Full path of the file
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// The size of the file in bytes
        /// </summary>
        public long Length { get; set; }
    }
}
