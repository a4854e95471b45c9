/*
 * Describes a blob container by its name, address, last change time, access level and metadata.
 */
namespace Gallerel.Libraries.Azure.Models.Storage
{
    using System;
    using System.Collections.Generic;

    public class BlobContainerInfo
    {
        public string Name { get; set; }

        public Uri Uri { get; set; }

        public DateTimeOffset LastModified { get; set; }

        /// <summary>Public access: none, blob, or container.</summary>
        public string PublicAccessLevel { get; set; }

        /// <summary>
        /// Starts empty rather than null, so entries can be added straight away.
        /// </summary>
        public IDictionary<string,string> Metadata { get; set; } = new Dictionary<string, string>();
    }
}
