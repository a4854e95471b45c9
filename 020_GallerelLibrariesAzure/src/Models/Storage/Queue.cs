/*
 * Describes a storage queue by name and address, with nullable first-message times and length, a
 * message-encoding flag and metadata.
 */
namespace Gallerel.Libraries.Azure.Models.Storage
{
    using System;
    using System.Collections.Generic;

    public class Queue
    {
        public string Name { get; set; }

        public DateTimeOffset? FirstMessageInsertionTime { get; set; }

        public DateTimeOffset? FirstMessageExpirationTime { get; set; }

        public int? Length { get; set; }

        public bool EncodeMessage { get; set; }

        /// <summary>
        /// Null until assigned, because it has no empty default.
        /// </summary>
        public IDictionary<string, string> Metadata { get; set; }

        public Uri Uri { get; set; }
    }
}
