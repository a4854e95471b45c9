/*
 * Describes a file share by its name, address, last change time, optional quota and metadata.
 */
namespace Gallerel.Libraries.Azure.Models.Storage
{
    using System;
    using System.Collections.Generic;

    public class FileShareInfo
    {
        public string Name { get; set; }

        public Uri Uri { get; set; }

        public DateTimeOffset LastModified { get; set; }

        /// <summary>Configured quota for the file share (GiB).</summary>
        public long? QuotaInGB { get; set; }

        /// <summary>
        /// Starts empty rather than null, so entries can be added at once.
        /// </summary>
        public IDictionary<string,string> Metadata { get; set; } = new Dictionary<string, string>();
    }
}
