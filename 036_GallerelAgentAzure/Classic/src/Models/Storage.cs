/*
 * Groups one storage account's connection string with its file shares, blob containers and queue
 * settings. It also holds one exception per kind of storage, and these stay out of JSON.
 */
namespace Gallerel.Agent.Azure.Models
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class Storage
    {
        /// <summary>
        /// All three members start non-null, so a new Storage can be walked without null checks.
        /// </summary>
        public Storage()
        {
            FileShares = new List<FileShare>();
            BlobContainers = new List<BlobContainer>();
            this.Queue = new Queue();
        }

        public bool Enabled { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ConnectionString { get; set; }
        public List<FileShare> FileShares { get; set; }
        public List<BlobContainer> BlobContainers { get; set; }
        public Queue Queue { get; set; }

        /// <summary>
        /// Separate slots let a blob failure be recorded without overwriting a file or queue
        /// failure on the same account.
        /// </summary>
        [JsonIgnore]
        public Exception BlobException { get; set; }

        [JsonIgnore]
        public Exception FileException { get; set; }

        [JsonIgnore]
        public Exception QueueException { get; set; }
    }
}
