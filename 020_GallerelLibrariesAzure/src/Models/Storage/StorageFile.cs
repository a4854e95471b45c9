using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.Storage
{
    /// <summary>
    /// Represents a file in Azure Storage.
    /// </summary>
    public sealed class StorageFile
    {
        /// <summary>
        /// Name of the blob.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Absolute URI to the blob, including snapshot query parameter if the blob is a
        /// snapshot.
        /// </summary>
        /// <value>The URI.</value>
        public Uri Uri { get; set; }

        /// <summary>
        /// Last modification date for the blob.
        /// </summary>
        public DateTimeOffset? LastModifiedDate { get; set; }

        /// <summary>
        /// Create date ** not supported in Fileshares **.
        /// </summary>
        public DateTimeOffset? CreateDate { get; set; }

        /// <summary>
        /// DateTime the file was last written to or the directory's metadata is changed.
        /// </summary>
        public DateTimeOffset? LastWrittenOn { get; set; }

        /// <summary>
        /// System UTC time when the file was last changed. This changes when any property of
        /// the file (including metadata) is changed.
        /// </summary>
        public DateTimeOffset? ChangedOn { get; set; }

        /// <summary>
        /// System UTC time when the file was last accessed. The Last Access Time is updated
        /// when a file is opened with read or read/write files, written to, or when file properties are read or written
        /// Frequency of access time updating will impact transaction costs and may be delayed or unavailable immediately after updating 
        /// Realtime Access Time (updated on every access) is not supported.
        /// </summary>
        public DateTimeOffset? LastAccessedOn { get; set; }

        /// <summary>
        /// The name of the file share where the file and directory are stored at.
        /// </summary>
        public string ShareName { get; set; }

        /// <summary>
        /// Full path from the root directory of the file e.g. FULLNAME is /work/data/Blah.xml where work is the file share name
        /// and data is a child directory.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Blob or file size in bytes.
        /// </summary>
        public long Length { get; set; }

        /// <summary>
        /// User-defined metadata for the file or directory.
        /// </summary>
        public IDictionary<string, string> MetaData { get; set; } = new Dictionary<string, string>();
    }
}
